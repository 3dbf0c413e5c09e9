/*
 * Example: dotnet run --project example -- FILE.csv [COPY.csv]
 * Analyzes FILE, types its columns, opens it through CSVDemographicInfo and, given COPY, saves
 * the data there.
 */
using BRASATEC.Application;
using BRASATEC.Data.IO;
using System;
using System.Globalization;
using System.Linq;

/// <summary>
/// Hands CSVDemographicInfo the process's current culture through IApplicationSettings.
/// </summary>
class Settings : IApplicationSettings {
    public CultureInfo CurrentCulture { get { return CultureInfo.CurrentCulture; } }
}

static class Program {
    static int Main(string[] args) {
        bool labels = false;
        DemographicVariable[] variables;
        // Any exception from this call is printed and ends the program with exit code 1. That
        // includes the one args[0] throws when no argument is given. Null is passed for the locale
        // and the progress meter, and labels is set by reference.
        try { variables = CSVDemographicFile.BuildDemographicInfo(args[0], null, null, ref labels); }
        catch(Exception exc) { Console.WriteLine(exc.Message); return 1; }

        Console.Write(CSVDemographicFile.Analyze(args[0], null, null));
        // A variable without categories prints nothing after its type.
        foreach(DemographicVariable variable in variables)
            Console.WriteLine("{0}: {1} {2}", variable.Label, variable.DataType,
                variable.Categories == null ? "" : string.Join(", ", variable.Categories.Select(c => c.Value)));
        Console.WriteLine("First row holds labels: {0}", labels);

        CSVDemographicInfo info = new CSVDemographicInfo() { ApplicationSettings = new Settings() };
        info.DemographicsFile = args[0];
        Console.WriteLine("HasHeaderRow: {0}", info.HasHeaderRow);
        foreach(ErrorQueryInfo error in info.QueryErrors(null))
            Console.WriteLine("{0}: {1}", error.Type, error.Message);

        IDemographicFileProvider provider = info.Open(null);
        Console.WriteLine("Respondents: {0}", provider.RespondentIDs.Count());
        // The copy is written only when a second path is given, and it is built from the provider
        // just opened.
        if(args.Length > 1) {
            CSVDemographicProvider.CreateFromObject(args[1], null, provider).Save();
            Console.WriteLine("Saved to {0}", args[1]);
        }
        return 0;
    }
}
