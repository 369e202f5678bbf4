using System;

/// <summary>The start: `dotnet run --project host`, then typed commands, one a line.</summary>
static class Program {
    static int Main() {
        var host = new GameHost(Console.Out);
        host.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!host.Execute(line)) break;
        return 0;
    }
}
