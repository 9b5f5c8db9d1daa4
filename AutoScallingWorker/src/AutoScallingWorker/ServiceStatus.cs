using System;

namespace AutoScallingWorker
{
    /// <summary>
    /// The instance count a schedule asks for.
    /// </summary>
    public class ServiceStatus
    {
        private int _instanceNumber;

        public int InstanceNumber
        {
            get { return _instanceNumber; }
            set { _instanceNumber = value; }
        }

        public override string ToString()
        {
            return "Instances: " + _instanceNumber;
        }
    }

    /// <summary>
    /// The status a deployment is to have now: its instance count, or to be stopped or deleted.
    /// CurrentTime is taken when it is created.
    /// </summary>
    public class NextServiceStatus : ServiceStatus
    {
        private DateTime _currentTime;
        private bool _stop;
        private bool _delete;

        public NextServiceStatus()
        {
            _currentTime = DateTime.Now;
        }

        public DateTime CurrentTime
        {
            get { return _currentTime; }
        }

        public bool Stop
        {
            get { return _stop; }
            set { _stop = value; }
        }

        public bool Delete
        {
            get { return _delete; }
            set { _delete = value; }
        }

        public override string ToString()
        {
            if (_delete) return "Delete Deployment";
            if (_stop) return "Stop Deployment";
            return base.ToString();
        }
    }
}
