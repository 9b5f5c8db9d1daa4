/*
 * Checks, with no storage or management service, how ServiceStatusController picks instance
 * counts, the next slot and a priority status, and how DeploymentConfiguration reads and rewrites
 * role counts. The helpers build schedules as objects rather than from XML. Expected values come
 * from the current day and hour, so the tests hold whenever they run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AutoScallingWorker;
using XMLParser.Configuration;
using Xunit;

namespace AutoScallingWorker.Tests
{
    /// <summary>
    /// The choices the deployment worker rests on, and the configuration it changes.
    /// </summary>
    public class RuleTests
    {
        private static readonly DayOfWeek Today = DateTime.Now.DayOfWeek;
        /// <summary>
        /// Wraps with % 7, so a Saturday (6) gives Sunday (0).
        /// </summary>
        private static readonly DayOfWeek Tomorrow = (DayOfWeek)(((int)Today + 1) % 7);

        [Fact]
        public void TodaysWeekdayScheduleComesBeforeTheDefault()
        {
            // The default schedule lists only tomorrow, yet the second assertion gets its 1, so a
            // default schedule is used whatever its days; a non-default schedule for today wins
            // with 5.
            Schedule byDefault = schedule(true, Tomorrow, slot(0, 1));
            Assert.Equal(5, instances(byDefault, schedule(false, Today, slot(0, 5))));
            Assert.Equal(1, instances(byDefault, schedule(false, Tomorrow, slot(0, 6))));
        }

        [Fact]
        public void LatestStartedTimeSlotComesBeforeTheDefaultSlot()
        {
            // Hour 24 never starts; at midnight both slots start at 0:00 and the later listed wins.
            Assert.Equal(DateTime.Now.Hour > 0 ? 4 : 2, instances(schedule(false, null, slot(DateTime.Now.Hour, 4), slot(0, 2), slot(24, 8), slot(-1, 7, true))));
            // With no slot started yet and a default slot present, the default slot's 7 is used.
            Assert.Equal(7, instances(schedule(false, null, slot(24, 8), slot(-1, 7, true))));
        }

        [Fact]
        public void NextSlotIsTheLatestStartedSlottedWindow()
        {
            // At noon the 8, 10 and 11 o'clock windows have started; 11 has no slot and 13 hasn't
            // started, so staging from 10 is the latest slotted one.
            List<TopTimeSchedule> windows = new List<TopTimeSchedule> { window(8, "production"), window(10, "staging"), window(13, "production"), window(11, null) };
            DateTime noon = DateTime.Today.AddHours(12);
            Assert.Equal("staging", ServiceStatusController.getNextSlot(noon, windows, "Production"));
            // Null when the latest slot matches the current one, compared without regard to case;
            // at 7:00 no window has started.
            Assert.Null(ServiceStatusController.getNextSlot(noon, windows, "Staging"));
            Assert.Null(ServiceStatusController.getNextSlot(DateTime.Today.AddHours(7), windows, "Staging"));
        }

        [Fact]
        public void PriorityWindowHoldsTodayWithoutASlot()
        {
            // With no days and no slot type the window applies; adding only tomorrow's day, or a
            // slot type, makes the call return null.
            TopTimeSchedule allDay = new TopTimeSchedule { InitialHour = 0, FinalHour = 23, FinalMinute = 59, StopDeployment = true, Instances = 3 };
            List<TopTimeSchedule> windows = new List<TopTimeSchedule> { allDay };
            NextServiceStatus status = ServiceStatusController.getNextStatusFromXmlDeploymentPrioritySchedules(windows);
            Assert.True(status.Stop);
            Assert.False(status.Delete);
            Assert.Equal(3, status.InstanceNumber);

            allDay.DaysOfWeek.Add(Tomorrow);
            Assert.Null(ServiceStatusController.getNextStatusFromXmlDeploymentPrioritySchedules(windows));
            allDay.DaysOfWeek.Clear();
            allDay.SlotType = "production";
            Assert.Null(ServiceStatusController.getNextStatusFromXmlDeploymentPrioritySchedules(windows));
        }

        [Fact]
        public void DeploymentConfigurationChangesOneRolesCount()
        {
            // Reads Deployment.cscfg from the test output folder; both of its roles are expected
            // at one instance.
            DeploymentConfiguration configuration = new DeploymentConfiguration(File.ReadAllText("Deployment.cscfg"));
            Assert.Equal(1, configuration.getInstances("WorkerRole"));
            Assert.False(configuration.Edited);

            configuration.setInstances(5, "WorkerRole");
            Assert.True(configuration.Edited);
            // Parsing getXML's output again shows the new count was written into the document and
            // the other role kept its own.
            DeploymentConfiguration changed = new DeploymentConfiguration(configuration.getXML());
            Assert.Equal(5, changed.getInstances("WorkerRole"));
            Assert.Equal(1, changed.getInstances("WebRole"));
            Assert.ThrowsAny<Exception>(() => changed.getInstances("MissingRole"));
        }

        /// <summary>
        /// The count getNextStatus chooses from the schedules in the order given.
        /// </summary>
        private static int instances(params Schedule[] schedules)
        {
            return ServiceStatusController.getNextStatus(new List<Schedule>(schedules)).InstanceNumber;
        }

        private static Schedule schedule(bool isDefault, DayOfWeek? day, params TimeSchedule[] slots)
        {
            Schedule schedule = new Schedule { IsDefault = isDefault, TimeSchedules = new List<TimeSchedule>(slots) };
            if (day.HasValue) schedule.DaysOfWeek.Add(day.Value);
            return schedule;
        }

        private static TimeSchedule slot(int hour, int instances, bool isDefault = false)
        {
            // Minutes is 0, so each slot starts on the hour.
            return new TimeSchedule { Hour = hour, Minutes = 0, Instances = instances, IsDefault = isDefault };
        }

        private static TopTimeSchedule window(int hour, string slot)
        {
            return new TopTimeSchedule { InitialHour = hour, SlotType = slot };
        }
    }
}
