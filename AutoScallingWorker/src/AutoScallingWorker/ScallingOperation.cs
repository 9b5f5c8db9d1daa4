/*
 * Describes one request for ServiceController.doOperation: the operation, plus an instance count
 * or a deployment configuration string when the operation needs one. A count of -1 means none was
 * given. Equality and the hash use only the operation and the count, and only objects of exactly
 * this type compare equal. The hash adds the count to the operation's hash, so equal objects hash
 * alike.
 */
using System;

namespace AutoScallingWorker
{
    public class ScallingOperation
    {
        private const int NULL_INSTANCES = -1;
        private ServiceOperation _operation;
        private int _count;
        private string _deploymentInfo;

        

        public ScallingOperation(ServiceOperation operation)
            : this(operation, NULL_INSTANCES)
        {}

        public ScallingOperation(ServiceOperation operation, int instanceCount)
        {
            this._operation = operation;
            this._count = instanceCount;
        }

        /// <summary>
        /// The worker uses this form for ChangeDeploymenConfigurations, passing Base64-encoded
        /// configuration XML.
        /// </summary>
        public ScallingOperation(ServiceOperation operation, string deploymentInfo)
        {
            this._operation = operation;
            this._deploymentInfo = deploymentInfo;
            this._count = NULL_INSTANCES;
        }


        public String DeploymentInfo
        {
            get { return _deploymentInfo; }
        }

        public int InstanceCount
        {
            get { return _count; }
        }

        public ServiceOperation Operation
        {
            get { return _operation; }
        }


        public override bool Equals(object obj)
        {
            if ((obj == null) || !this.GetType().Equals(obj.GetType()))
            {
                return false;
            }
            else
            {
                ScallingOperation p = (ScallingOperation)obj;

                return (_count == p.InstanceCount) && (_operation == p.Operation);
            }
        }

        public override int GetHashCode()
        {
            return _operation.GetHashCode() + _count;
        }
    }
}
