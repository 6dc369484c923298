/*
 * Command-line sample that looks up a shredding algorithm by the id in its first argument, queues
 * each later argument as a folder if one exists there or else as a file, prints updates and
 * progress, and awaits the run.
 */
using DrameRo.FileShredder.Core.Algorithms;
using DrameRo.FileShredder.Core.Engine;

// Usage: dotnet run --project examples/ShredFiles -- <algorithm-id> <path>...
var algorithm = args.Length > 0 ? AlgorithmRegistry.FindById(args[0]) : null;
if (algorithm == null)
{
    Console.WriteLine("Usage: ShredFiles <algorithm-id> <path>...");
    foreach (var a in AlgorithmRegistry.All)
        Console.WriteLine($"  {a.Id,-14} {a.DisplayName}: {a.Description}");
    // A missing or unknown id prints the registry listing and exits with code 1.
    return 1;
}

var engine = new ShredEngine();
engine.ItemUpdated += (_, item) => Console.WriteLine($"{item.Path}: {item.Stage} {item.Status} {item.Message}");
engine.Progress += (_, p) => Console.WriteLine($"{p.Item.Path}: {p.TotalProgress01:P0} {p.MbPerSec:F1} MiB/s ETA {p.Eta}");

foreach (var path in args.Skip(1))
    engine.Enqueue(path, Directory.Exists(path));

await engine.StartAsync(algorithm);
return 0;
