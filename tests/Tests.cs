/*
 * Tests the helper against this test assembly itself, which declares its own Activatable and
 * Threading attributes in the Windows.Foundation.Metadata namespace. Both tests expect only
 * classes marked Activatable, in declaration order. Each is listed with the model named by its
 * Threading argument, or "both" when it has none.
 */
#:package xunit.v3@3.2.2
#:project ../src/shared/MetadataHelper.Helper
#:property PublishAot=false
using static Microsoft.Cci.Helper.PeReaderHelper;
using Xunit;

namespace Windows.Foundation.Metadata
{
    enum ThreadingModel { STA = 1, MTA = 2 }
    class ActivatableAttribute : System.Attribute { }
    class ThreadingAttribute : System.Attribute { public ThreadingAttribute(ThreadingModel aModel) { } }

    [Activatable, Threading(ThreadingModel.MTA)] class Mta { }
    [Activatable] class Both { }
    /// <summary>
    /// It has a Threading attribute but no Activatable one, so neither expected result includes it.
    /// </summary>
    [Threading(ThreadingModel.STA)] class Unregistered { }
}

public class PeReaderHelperTests
{
    /// <summary>
    /// The test assembly is read as the metadata file because the attributed classes above are
    /// compiled into it.
    /// </summary>
    private static readonly string kFile = typeof(PeReaderHelperTests).Assembly.Location;

    [Fact]
    public void ListsRegisteredClasses() => Assert.Equal(["Windows.Foundation.Metadata.Mta MTA", "Windows.Foundation.Metadata.Both both"],
        LoadWinmdActivatableClasses(kFile).Select(c => $"{c.Id} {c.ThreadingModel}"));

    [Fact]
    public void WritesXml() => Assert.Equal("<ActivatableClasses><ActivatableClass Id=\"Windows.Foundation.Metadata.Mta\" ThreadingModel=\"MTA\" />"
        + "<ActivatableClass Id=\"Windows.Foundation.Metadata.Both\" ThreadingModel=\"both\" /></ActivatableClasses>",
        LoadWinmdActivatableClassesAsXml(kFile));
}
