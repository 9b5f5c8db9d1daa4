/*
 * Deployment states whose names are compared against a deployment's Status string.
 */
namespace AutoScallingWorker
{
    public enum DeploymentStatus {  Running, Suspended, RunningTransitioning, SuspendedTransitioning, Starting, Suspending, Deploying, Deleting }
}
