// Stand-in for the Azure role host: creates the worker role, calls OnStart and, when it returns
// true, Run, which loops until the process is stopped.
// dotnet run stubs/RoleHost.cs
#:project ../AutoScallingWorker/src/AutoScallingWorker/AutoScallingWorker.csproj
#:property PublishAot=false

AutoScallingWorker.WorkerRole role = new AutoScallingWorker.WorkerRole();
if (role.OnStart()) role.Run();
