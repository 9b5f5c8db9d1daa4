// Stand-in for the Azure role runtime's RoleEntryPoint: the host (stubs/RoleHost.cs) creates the
// role, calls OnStart and, when it returns true, Run.
namespace Microsoft.WindowsAzure.ServiceRuntime
{
    public abstract class RoleEntryPoint
    {
        public virtual bool OnStart()
        {
            return true;
        }

        public abstract void Run();
    }
}
