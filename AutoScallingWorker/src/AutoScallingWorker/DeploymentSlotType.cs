/*
 * Lower-case slot names; callers lower both sides before comparing.
 */
namespace AutoScallingWorker
{
    public static class DeploymentSlotType
    {
        public const string Staging = "staging";
        public const string Production = "production";
    }
}
