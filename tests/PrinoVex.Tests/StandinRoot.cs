using System;
using System.IO;
using Xunit;

namespace PrinoVex.Tests
{
    // The stand-ins read PRINOVEX_STANDIN_ROOT from the process's environment, so the tests that
    // lay data there run one at a time, each in a fresh folder.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class StandinRoot : IDisposable
    {
        public const string Name = "PRINOVEX_STANDIN_ROOT";

        public string Path { get; } = Directory.CreateTempSubdirectory("prinovex-standin").FullName;

        public StandinRoot()
        {
            Environment.SetEnvironmentVariable(Name, Path);
        }

        public string Lay(string relativePath, string content)
        {
            var file = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            return file;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Name, null);
            Directory.Delete(Path, true);
        }
    }
}
