/*
 * Decides what each deployment should look like now and carries it out through
 * ServiceController.doOperation. Role schedules give the instance count: a schedule for today is
 * picked, then its latest time entry that has started. Top-level schedules without a slot type can
 * force a stop or delete, while those with a slot type decide which slot the deployment should be
 * in. The start, stop, delete and swap helpers compare the online Status string with
 * DeploymentStatus names to skip steps already done, and some call each other, such as delete
 * stopping first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Samples.WindowsAzure.ServiceManagement;
using XMLParser.Configuration;

namespace AutoScallingWorker
{
    class ServiceStatusController
    {

        public static ServiceStatus getNextStatus(List<Schedule> schedules)
        {
            return getNextStatusFromXmlConfiguration(schedules);
        }

        /// <summary>
        /// Picks the day's schedule, then the non-default time entry with the latest start not
        /// after now, else the default entry. Example: entries at 06:00, 12:00 and 18:00 with the
        /// time at 14:00 end on 12:00, because 18:00 has not started.
        /// </summary>
        private static ServiceStatus getNextStatusFromXmlConfiguration(List<Schedule> schedules)
        {
            Schedule currentSchedule;

            NextServiceStatus nextStatus = new NextServiceStatus();

            currentSchedule = getNextSchedule(nextStatus.CurrentTime, schedules);

            // Kept for when no timed entry has started yet, such as just after midnight; throws
            // NullReferenceException if getNextSchedule returned null.
            TimeSchedule defaultTime = currentSchedule.TimeSchedules.Where(timeSchedule => timeSchedule.IsDefault).FirstOrDefault<TimeSchedule>();

            TimeSchedule newTime = null;
            // An entry is kept only if it started by now and not before the one held, so equal
            // start times go to the later entry in the list.
            foreach (TimeSchedule timeSchedule in currentSchedule.TimeSchedules)
            {
                if (ServiceStatusUtils.isIn(nextStatus.CurrentTime, timeSchedule, newTime))
                {
                    newTime = timeSchedule;
                }
            }

            if (newTime == null) newTime = defaultTime; 

            // Neither a started entry nor a default one exists; the worker's catch block logs
            // this.
            if (newTime == null) throw new Exception();

            nextStatus.Delete = false;
            nextStatus.Stop = false;
            nextStatus.InstanceNumber = newTime.Instances;

            return nextStatus;
        }

        /// <summary>
        /// Returns the first top-level schedule without a slot type whose days include today and
        /// whose window holds the current time, or null; list order decides overlaps.
        /// </summary>
        public static NextServiceStatus getNextStatusFromXmlDeploymentPrioritySchedules(List<TopTimeSchedule> prioritySchedules)
        {
            NextServiceStatus nextStatus = new NextServiceStatus();

            foreach (TopTimeSchedule schedule in prioritySchedules)
            {
                if (String.IsNullOrEmpty(schedule.SlotType) && ServiceStatusUtils.isIn(nextStatus.CurrentTime, schedule))
                {
                    nextStatus.Delete = schedule.DeleteDeployment;
                    nextStatus.Stop = schedule.StopDeployment;
                    nextStatus.InstanceNumber = schedule.Instances;
                    return nextStatus;
                }
            }
            return null;
        }

        


        /// <summary>
        /// Preference order: the first schedule whose days include today (a null or empty day list
        /// counts as every day), then a default schedule for today, then any default schedule, else
        /// null.
        /// </summary>
        private static Schedule getNextSchedule(DateTime now, List<Schedule> schedules)
        {
            Schedule defaultSchedule;
            try
            {
                // First throws when nothing matches; the catch turns that into null.
                defaultSchedule = schedules.Where(
                    delegate(Schedule schedule) { return schedule.IsDefault && ServiceStatusUtils.isToday(now, schedule.DaysOfWeek); }
                ).First<Schedule>(); 
                
            }
            catch (Exception)
            {
                defaultSchedule = null;
            }

            if (defaultSchedule == null)
            {
                try
                {
                    defaultSchedule = schedules.Where(schedule => schedule.IsDefault).First<Schedule>();
                } 
                catch (Exception)
                {
                    defaultSchedule = null;
                }
            }
            Schedule newSchedule = null;



            // The first schedule for today wins even if it is a default one, so list order
            // matters.
            foreach (Schedule schedule in schedules)
            {
                if (ServiceStatusUtils.isToday(now, schedule.DaysOfWeek))
                {
                    newSchedule = schedule;
                    break;
                }
            }
            if (newSchedule == null) newSchedule = defaultSchedule;


            if (schedules == null) throw new Exception();
            return newSchedule;
        }


        /// <summary>
        /// Reads the result through ServiceController.getResponse right after the GetDeployment
        /// call; returns null when that call reports failure.
        /// </summary>
        public static Microsoft.Samples.WindowsAzure.ServiceManagement.Deployment getOnlineDeploymentStatus(string subscriptionId, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, DeploymentInfo deploymentInfo, HostedServiceInfo hostedService)
        {
            if (ServiceController.doOperation(subscriptionId, cert, deploymentInfo, hostedService, new ScallingOperation(ServiceOperation.GetDeployment)))
            {
                return (Microsoft.Samples.WindowsAzure.ServiceManagement.Deployment)ServiceController.getResponse();
            }
            else return null;
        }

        public static bool startDeploymentIfNeeded(string subscriptionId, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, DeploymentInfo deploymentInfo, HostedServiceInfo hostedService, Microsoft.Samples.WindowsAzure.ServiceManagement.Deployment deployment)
        {
            // A Deleting deployment counts as absent, so a new one is requested; any other status
            // returns false without a call.
            if (deployment == null || deployment.Status.Equals(DeploymentStatus.Deleting.ToString()))
            {
                if (initiateDeployment(subscriptionId, cert, deploymentInfo, hostedService))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Delete wins over Stop when a deployment exists; Stop with no deployment creates one;
        /// Delete with no deployment does nothing. Any failed call throws for the caller to log.
        /// </summary>
        public static void handleWithDeploymentPrioritySchedule(string subscriptionId, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, DeploymentInfo deploymentInfo, HostedServiceInfo hostedService, NextServiceStatus status, Microsoft.Samples.WindowsAzure.ServiceManagement.Deployment actualDeployment)
        {
            if (actualDeployment != null && status.Delete)
            {
                if (!deleteDeployment(subscriptionId, cert, deploymentInfo, hostedService, actualDeployment.Status)) throw new Exception();
            }
            else if (actualDeployment != null && status.Stop)
            {
                if (!stopDeployment(subscriptionId, cert, deploymentInfo, hostedService, actualDeployment.Status)) throw new Exception();
            }
            else if (actualDeployment == null && status.Stop) 
            {
                if (!initiateDeployment(subscriptionId, cert, deploymentInfo, hostedService)) 
                { 
                    throw new Exception();
                }
            }
        }


        public static bool stopDeployment(string subscriptionId, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, DeploymentInfo deploymentInfo, HostedServiceInfo hostedService, string actualStatus)
        {
            // Already suspended or suspending counts as done and returns true without a call.
            if (!actualStatus.Equals(DeploymentStatus.Suspended.ToString()) && !actualStatus.Equals(DeploymentStatus.Suspending.ToString()) && !actualStatus.Equals(DeploymentStatus.SuspendedTransitioning.ToString()))
            {
                return ServiceController.doOperation(subscriptionId, cert, deploymentInfo, hostedService, new ScallingOperation(ServiceOperation.Stop));
            }

            return true;
        }

        public static bool deleteDeployment(string subscriptionId, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, DeploymentInfo deploymentInfo, HostedServiceInfo hostedService, string actualStatus)
        {
            // Already deleting counts as done; otherwise the deployment is stopped first and
            // deleted only if stopping succeeded.
            if (!actualStatus.Equals(DeploymentStatus.Deleting.ToString()))
            {
                if (stopDeployment(subscriptionId, cert, deploymentInfo, hostedService, actualStatus))
                {
                    return ServiceController.doOperation(subscriptionId, cert, deploymentInfo, hostedService, new ScallingOperation(ServiceOperation.Delete));
                }
                else return false;
            }

            return true;
        }

        private static bool initiateDeployment(string subscriptionId, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, DeploymentInfo deploymentInfo, HostedServiceInfo hostedService)
        {
            return ServiceController.doOperation(subscriptionId, cert, deploymentInfo, hostedService, new ScallingOperation(ServiceOperation.Start));
        }

        /// <summary>
        /// Among top-level schedules with a slot type, takes the one with the latest start not
        /// after now, ignoring days and end times, and returns its slot only if it differs from
        /// currentSlot, ignoring case. Example: production at 08:00 and staging at 20:00, now 21:10
        /// in Production, gives staging; at 07:00 none has started and the result is null.
        /// </summary>
        public static string getNextSlot(DateTime now, List<TopTimeSchedule> topSchedules, string currentSlot)
        {
            TopTimeSchedule scheduleWorking = null;

            int nowHour = now.Hour;
            int nowMinute = now.Minute;
            foreach(TopTimeSchedule schedule in topSchedules)
            {
                if (!String.IsNullOrEmpty(schedule.SlotType))
                {
                    // Replace the held schedule only with one starting at or after it and not
                    // after now; equal starts go to the later entry.
                    if (scheduleWorking != null && ServiceStatusUtils.isTimeLaterThan(scheduleWorking.InitialHour, scheduleWorking.InitialMinute, schedule.InitialHour, schedule.InitialMinute) && ServiceStatusUtils.isTimeLaterThan(schedule.InitialHour, schedule.InitialMinute, nowHour, nowMinute))
                    {
                        scheduleWorking = schedule;
                    }
                    else if (scheduleWorking == null && ServiceStatusUtils.isTimeLaterThan(schedule.InitialHour, schedule.InitialMinute, nowHour, nowMinute))
                    {
                        scheduleWorking = schedule;
                    }
                }
            }

            if (scheduleWorking != null && !scheduleWorking.SlotType.ToLower().Equals(currentSlot.ToLower()))
            {
                return scheduleWorking.SlotType;
            }

            return null;

        }


        public static bool swapDeployment(string subscriptionId, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, DeploymentInfo deploymentInfo, HostedServiceInfo hostedService, Microsoft.Samples.WindowsAzure.ServiceManagement.Deployment deployment, string nextSlot)
        {
            // Moving to staging deletes the current deployment and starts a new one instead of
            // issuing a swap.
            if (nextSlot.ToLower().Equals(DeploymentSlotType.Staging.ToLower()))
            {
                if (deleteDeployment(subscriptionId, cert, deploymentInfo, hostedService, deployment.Status))
                {
                    return initiateDeployment(subscriptionId, cert, deploymentInfo, hostedService);
                }
            }
            else if (ServiceController.doOperation(subscriptionId, cert, deploymentInfo, hostedService, new ScallingOperation(ServiceOperation.Swap)))
            {
                // Success is judged by re-reading the deployment and checking its slot is now
                // nextSlot; the reassignment stays local to this method.
                deployment = getOnlineDeploymentStatus(subscriptionId, cert, deploymentInfo, hostedService);
                return deployment != null && deployment.DeploymentSlot.ToLower().Equals(nextSlot.ToLower());
            }

            return false;
        }
    }


}
