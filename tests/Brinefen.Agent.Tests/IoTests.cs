/*
 * Checks that FileSystemTools.Default can write to a file name with no folder part, placing it in
 * the current directory.
 */
using Brinefen.Agent.IO.Tools;
using Xunit;

namespace Brinefen.Agent.Tests;

public class IoTests
{
    [Fact]
    public void WriteToABareFileNameWritesInTheCurrentFolder()
    {
        var name = $"bare-{Guid.NewGuid():N}.txt";
        try
        {
            FileSystemTools.Default.WriteAllText(name, "x");
            Assert.Equal("x", File.ReadAllText(name));
        }
        finally { File.Delete(name); }
    }
}
