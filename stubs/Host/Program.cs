// Stand-in for the capture host: runs one action of the connector and prints what came back.
//   mono Host.exe ACTION [NAME=VALUE ...] [@NAME ...]
using System;
using PriraTor.Connectors.Google.Drive.Client;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Google.Drive.Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var run = new HostRun(new Connector(), args);
            var result = run.Run();

            Console.WriteLine("Result: " + result);
            foreach (var reference in run.DocumentReferences)
                Console.WriteLine($"Document reference {reference.Key}: {reference.Value}");
            foreach (var value in run.DisplayValues)
                Console.WriteLine("Display value: " + value);
            foreach (var line in run.Context.Log)
                Console.WriteLine("Log " + line);

            return result == ActionResult.OK ? 0 : 1;
        }
    }
}
