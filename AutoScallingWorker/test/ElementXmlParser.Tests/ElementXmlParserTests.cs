/*
 * Tests the element-style parser on a sample file, checking the tree it builds, documents that
 * differ only in declaration, namespace or whitespace, and the errors it reports. The parser keeps
 * its result and error text in static members, so each check reads them right after the parseXML
 * call it tests. C# evaluates arguments left to right, so the message given to Assert comes from
 * that same call.
 */
using System;
using System.IO;
using System.Linq;
using XMLParser;
using XMLParser.Configuration;
using Xunit;

namespace ElementXmlParser.Tests
{
    public class ElementXmlParserTests
    {
        private const string Root = "AutoScallingConfiguration";

        /// <summary>
        /// Read relative to the working directory when the class is first used; a missing file
        /// fails every test in the class.
        /// </summary>
        private static readonly string Sample = File.ReadAllText("ElementConfiguration.xml");

        [Fact]
        public void ParsesTheSample()
        {
            Assert.True(AutoScallingXmlParser.parseXML(Sample), AutoScallingXmlParser.getXmlErrors());

            SubscriptionInfo subscription = AutoScallingXmlParser.ParsedConfig.Subscriptions.Single();
            Assert.Equal("00000000-0000-0000-0000-000000000001", subscription.Id);
            HostedServiceInfo service = subscription.HostedServices.Single();
            Assert.Equal("autoscallingsample", service.UrlPrefix);
            DeploymentInfo deployment = service.Deployments.Single();
            Assert.Equal("Production", deployment.Slot);

            Schedule schedule = deployment.Schedules.Single();
            Assert.False(schedule.IsDefault);
            Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Friday }, schedule.DaysOfWeek);
            Assert.True(schedule.TimeSchedules[0].IsDefault);
            Assert.Equal(1, schedule.TimeSchedules[0].Instances);
            TimeSchedule morning = schedule.TimeSchedules[1];
            Assert.Equal(new[] { 8, 30, 3 }, new[] { morning.Hour, morning.Minutes, morning.Instances });
            Assert.False(morning.IsDefault);

            // An XML declaration, a namespace declaration on the root and indentation are accepted.
            string start = "<" + Root + "><Subscription";
            // The last two variants differ from the sample only if its root tag is directly
            // followed by the first Subscription tag; otherwise Replace returns the sample
            // unchanged.
            foreach (string document in new[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + Sample,
                Sample.Replace(start, "<" + Root + " xmlns=\"\"><Subscription"), Sample.Replace(start, "<" + Root + ">\n  <Subscription") })
            {
                Assert.True(AutoScallingXmlParser.parseXML(document), AutoScallingXmlParser.getXmlErrors());
            }
        }

        [Fact]
        public void RejectsInvalidDocuments()
        {
            // Stripping the root tags and repeating the rest yields two identical subscriptions
            // under one root, so the duplicate id check trips.
            string body = Sample.Trim().Replace("<" + Root + ">", "").Replace("</" + Root + ">", "");
            Assert.False(AutoScallingXmlParser.parseXML("<" + Root + ">" + body + body + "</" + Root + ">"));
            Assert.Contains("Error duplicate Subscription id", AutoScallingXmlParser.getXmlErrors());

            Assert.False(AutoScallingXmlParser.parseXML(Sample.Replace("<Slot>", "<Label>x</Label><Slot>")));
            Assert.Contains("invalid child element 'Label'", AutoScallingXmlParser.getXmlErrors());

            // Equal, not Contains: the text must come from this call alone and not carry over from
            // the earlier failures.
            Assert.False(AutoScallingXmlParser.parseXML(Sample.Replace("<Hour>", "<Default>true</Default><Hour>")));
            Assert.Equal("Error Parsing\n", AutoScallingXmlParser.getXmlErrors());

            // Malformed XML and a schedule's Default that is no boolean fail instead of throwing.
            Assert.False(AutoScallingXmlParser.parseXML(Sample.Replace("</Slot>", "</Slt>")));
            Assert.EndsWith("Error Parsing\n", AutoScallingXmlParser.getXmlErrors());
            // 'yes' is not an xs:boolean value, unlike true, false, 1 or 0.
            Assert.False(AutoScallingXmlParser.parseXML(Sample.Replace("<DayOfWeek>Monday", "<Default>yes</Default><DayOfWeek>Monday")));
            Assert.EndsWith("Error Parsing\n", AutoScallingXmlParser.getXmlErrors());
        }
    }
}
