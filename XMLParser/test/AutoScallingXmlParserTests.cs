/*
 * Tests the attribute-style parser on its sample file: the tree it builds, with name references
 * resolved to shared objects, a schema error, and names that fail to resolve or repeat. The
 * parser's result and error text are static, so each check reads them right after the parseXML
 * call it tests.
 */
using System;
using System.IO;
using System.Linq;
using XMLParser;
using XMLParser.Configuration;
using Xunit;

namespace XMLParser.Tests {

    public class AutoScallingXmlParserTests {

        private static readonly string Sample = File.ReadAllText("AutoScallingConfiguration.xml");

        [Fact]
        public void ParsesTheSample() {
            Assert.True(AutoScallingXmlParser.parseXML(Sample), AutoScallingXmlParser.getXmlErrors());

            SubscriptionInfo sub = AutoScallingXmlParser.ParsedConfig.Subscriptions.Single();
            Assert.Equal("00000000-0000-0000-0000-000000000001", sub.Id);
            Assert.Equal("devstoreaccount1", sub.Storages.Single().Name);

            HostedServiceInfo service = sub.HostedServices.Single();
            Assert.Equal("autoscallingsample", service.UrlPrefix);
            // Schedules and their time slots keep document order, which the index and sequence
            // checks rely on.
            Schedule workdays = service.Schedules[0];
            Assert.False(workdays.IsDefault);
            Assert.Equal(5, workdays.DaysOfWeek.Count);
            Assert.Contains(DayOfWeek.Friday, workdays.DaysOfWeek);
            Assert.True(workdays.TimeSchedules[0].IsDefault);
            Assert.Equal(new[] { -1, 8, 18 }, workdays.TimeSchedules.Select(t => t.Hour));
            Assert.Equal(new[] { 1, 3, 2 }, workdays.TimeSchedules.Select(t => t.Instances));
            Assert.True(service.Schedules[1].IsDefault);

            DeploymentInfo deployment = service.Deployments.Single();
            Assert.Equal("deployments", deployment.StoragePath);
            // Same, not Equal: the deployment's storage and the role's schedule resolve to the
            // very objects in the subscription's and service's lists.
            Assert.Same(sub.Storages[0], deployment.Storage);
            Assert.Equal(new[] { "WebRole", "WorkerRole" }, deployment.Roles.Select(r => r.Name));
            Assert.Equal(4, deployment.Roles[0].MaxInstances);
            Assert.Equal(-1, deployment.Roles[1].MaxInstances);
            Assert.Same(service.Schedules[1], deployment.Roles[1].Schedules.Single());

            TopTimeSchedule top = deployment.TopTimeSchedules.Single();
            Assert.True(top.StopDeployment);
            Assert.False(top.DeleteDeployment);
            Assert.Null(top.SlotType);
            Assert.Equal(new[] { 1, 0, 5, 0, -1 }, new[] { top.InitialHour, top.InitialMinute, top.FinalHour, top.FinalMinute, top.Instances });
            Assert.Equal(DayOfWeek.Sunday, top.DaysOfWeek.Single());
        }

        [Fact]
        public void SchemaViolationIsReported() {
            // Misspelling an attribute makes the schema validator report it, and that message
            // reaches the error text.
            Assert.False(AutoScallingXmlParser.parseXML(Sample.Replace("urlprefix=", "urlprefx=")));
            Assert.Contains("'urlprefx' attribute is not declared", AutoScallingXmlParser.getXmlErrors());
        }

        /// <summary>
        /// Each case edits one spot: a role refers to 'nightly' in place of 'always', a second
        /// storage or hosted service repeats the sample's storage name or URL prefix, or a second
        /// deployment is added. The schema accepts all four, since an added hostedservice may omit
        /// schedules and deployments, so the failure comes after validation.
        /// </summary>
        [Theory]
        [InlineData("<schedule name=\"always\"/>", "<schedule name=\"nightly\"/>")]
        [InlineData("</storages>", "<storage name=\"devstoreaccount1\" key=\"other\"/></storages>")]
        [InlineData("</services>", "<hostedservice name=\"Other\" urlprefix=\"autoscallingsample\"/></services>")]
        [InlineData("</deployments>", "<deployment name=\"sampledeployment\" storagerelativepath=\"other\" storage=\"devstoreaccount1\"><roles><role name=\"R\"><schedule name=\"always\"/></role></roles></deployment></deployments>")]
        public void UnresolvedOrDuplicateNamesFailTheBuild(string text, string replacement) {
            Assert.False(AutoScallingXmlParser.parseXML(Sample.Replace(text, replacement)));
            // Such failures leave the error text empty and ParsedConfig null, whatever an earlier
            // call parsed.
            Assert.Equal("", AutoScallingXmlParser.getXmlErrors());
            Assert.Null(AutoScallingXmlParser.ParsedConfig);
        }
    }
}
