/*
 * Management actions a ScallingOperation can ask ServiceController.doOperation to perform.
 */
namespace AutoScallingWorker
{
    public enum ServiceOperation
    {   
        Start,
        Run, 
        Stop, 
        Delete,
        Nothing,
        ChangeDeploymenConfigurations,
        GetDeployment,
        Swap
    }
}
