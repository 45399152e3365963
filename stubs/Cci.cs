// Stand-in for the CCI metadata reader (Microsoft.Cci), which no registry serves: the members called here, read with System.Reflection.Metadata.
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace Microsoft.Cci.MetadataReader;

using MetadataReader = System.Reflection.Metadata.MetadataReader;

interface IModule { IEnumerable<IReference> GetAllTypes(); }
interface IReference { IEnumerable<ICustomAttribute> Attributes { get; } }
interface ICustomAttribute { object Type { get; } IEnumerable<IMetadataConstant> Arguments { get; } }
interface IMetadataConstant { object Value { get; } }

class DefaultWindowsRuntimeHost(bool unify) : IDisposable
{
    private PEReader _reader;

    public IModule LoadUnitFrom(string aFileName)
    {
        // A missing or unreadable file makes File.OpenRead throw here, whereas the CCI host's
        // LoadUnitFrom returns a dummy unit instead.
        _reader = new PEReader(File.OpenRead(aFileName));
        return new Module(_reader.GetMetadataReader(unify ? MetadataReaderOptions.Default : MetadataReaderOptions.None));
    }

    public void Dispose() => _reader?.Dispose();
}

// Enum arguments are read as Int32, as WinRT enums are.
class Module(MetadataReader aReader) : IModule, ICustomAttributeTypeProvider<string>
{
    public IEnumerable<IReference> GetAllTypes() => aReader.TypeDefinitions.Select(t => new NamedTypeDefinition(
        GetTypeFromDefinition(aReader, t, 0),
        aReader.GetTypeDefinition(t).GetCustomAttributes().Select(aReader.GetCustomAttribute).Select(a => new MetadataAttribute(
            a.Constructor.Kind == HandleKind.MethodDefinition
                ? GetTypeFromDefinition(aReader, aReader.GetMethodDefinition((MethodDefinitionHandle)a.Constructor).GetDeclaringType(), 0)
                : GetTypeFromReference(aReader, (TypeReferenceHandle)aReader.GetMemberReference((MemberReferenceHandle)a.Constructor).Parent, 0),
            a.DecodeValue(this).FixedArguments.Select(v => new MetadataConstant(v.Value))))));

    public string GetTypeFromDefinition(MetadataReader aReader, TypeDefinitionHandle aType, byte aKind) =>
        GetFullName(aReader.GetTypeDefinition(aType).Namespace, aReader.GetTypeDefinition(aType).Name);
    public string GetTypeFromReference(MetadataReader aReader, TypeReferenceHandle aType, byte aKind) =>
        GetFullName(aReader.GetTypeReference(aType).Namespace, aReader.GetTypeReference(aType).Name);
    private string GetFullName(StringHandle aNamespace, StringHandle aName) => $"{aReader.GetString(aNamespace)}.{aReader.GetString(aName)}";

    public string GetPrimitiveType(PrimitiveTypeCode aCode) => aCode.ToString();
    public string GetSZArrayType(string aElementType) => aElementType + "[]";
    public string GetSystemType() => "System.Type";
    public bool IsSystemType(string aType) => aType == GetSystemType();
    public string GetTypeFromSerializedName(string aName) => aName;
    public PrimitiveTypeCode GetUnderlyingEnumType(string aType) => PrimitiveTypeCode.Int32;
}

record NamedTypeDefinition(string Name, IEnumerable<ICustomAttribute> Attributes) : IReference { public override string ToString() => Name; }
record MetadataAttribute(object Type, IEnumerable<IMetadataConstant> Arguments) : ICustomAttribute;
record MetadataConstant(object Value) : IMetadataConstant;
