/*
 * Named states a role instance can be in, from Initializing to Unresponsive.
 */
namespace AutoScallingWorker
{
    public enum RoleInstance { Initializing, Ready, Busy, Stopping, Stopped, Unresponsive }
}
