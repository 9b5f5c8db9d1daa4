// Parses an element-style configuration with the older parser and prints the subscription ids.
// dotnet run samples/ParseElementConfiguration.cs -- samples/ElementConfiguration.xml
#:project ../AutoScallingWorker/src/XMLParser/XMLParser.csproj
using XMLParser;

if (AutoScallingXmlParser.parseXML(File.ReadAllText(args[0])))
    foreach (var subscription in AutoScallingXmlParser.ParsedConfig.Subscriptions) Console.WriteLine("Subscription " + subscription.Id);
else
    Console.WriteLine("Invalid configuration:\n" + AutoScallingXmlParser.getXmlErrors());
