// Parses a scaling configuration with the worker's parser and prints what it built, or why not.
// dotnet run samples/ParseConfiguration.cs -- samples/AutoScallingConfiguration.xml
#:project ../XMLParser/src/XMLParser.csproj
using XMLParser;

if (AutoScallingXmlParser.parseXML(File.ReadAllText(args[0])))
    Console.WriteLine(AutoScallingXmlParser.ParsedConfig);
else
    Console.WriteLine("Invalid configuration:\n" + AutoScallingXmlParser.getXmlErrors());
