// Replacement for the provider manifest of the package EntityFramework6.Npgsql (not served): the PostgreSQL store
// types the MPPA model uses and their mapping to and from the EF primitive types. Store functions and the
// store schema definition (used only by design-time tools) are not provided.
//   bool <-> Boolean, int2 <-> Int16 (Byte is stored as int2), int4 <-> Int32, int8 <-> Int64, numeric <-> Decimal,
//   float4 <-> Single, float8 <-> Double, text / varchar(n) <-> String, uuid <-> Guid,
//   timestamp (without time zone) / date <-> DateTime, interval <-> TimeSpan, bytea <-> byte[]. (DateTimeOffset is not used.)
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace Npgsql
{
    /// <summary>
    /// The store types are built from the XML constant and mapped both ways. GetEdmType turns a
    /// store type into an EF type, and GetStoreType turns an EF primitive kind into a store type.
    /// For strings, GetStoreType picks varchar(n) when the max length is bounded and text
    /// otherwise. For decimals, it gives numeric with precision and scale only when both facets
    /// have bounded values. Kinds without a case throw NotSupportedException. LIKE arguments are
    /// escaped by putting '~' in front of '~', '%' and '_'.
    /// </summary>
    internal sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        internal const string Token = "PostgreSQL";

        private const string ManifestXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<ProviderManifest Namespace=""Npgsql"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""int2"" PrimitiveTypeKind=""Int16"" />
    <Type Name=""int4"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""int8"" PrimitiveTypeKind=""Int64"" />
    <Type Name=""numeric"" PrimitiveTypeKind=""Decimal"">
      <FacetDescriptions>
        <Precision Minimum=""1"" Maximum=""1000"" DefaultValue=""18"" Constant=""false"" />
        <Scale Minimum=""0"" Maximum=""1000"" DefaultValue=""2"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""float4"" PrimitiveTypeKind=""Single"" />
    <Type Name=""float8"" PrimitiveTypeKind=""Double"" />
    <Type Name=""text"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""varchar"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""10485760"" DefaultValue=""10485760"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""uuid"" PrimitiveTypeKind=""Guid"" />
    <Type Name=""timestamp"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""date"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision DefaultValue=""0"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""interval"" PrimitiveTypeKind=""Time"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""bytea"" PrimitiveTypeKind=""Binary"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
  </Types>
</ProviderManifest>";

        public NpgsqlProviderManifest()
            : base(XmlReader.Create(new StringReader(ManifestXml)))
        {
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every information type throws here, including the store schema definition and
            // mapping, where the package's manifest returns XML readers for them.
            throw new ProviderIncompatibleException("The provider manifest does not hold " + informationType + ".");
        }

        // Store type -> EF (conceptual) type.
        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name;
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            Facet facet;
            switch (name)
            {
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "varchar":
                    if (storeType.Facets.TryGetValue(MaxLengthFacetName, false, out facet) && !facet.IsUnbounded && facet.Value != null)
                    {
                        return TypeUsage.CreateStringTypeUsage(edm, true, false, (int)facet.Value);
                    }
                    return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "bytea":
                    return TypeUsage.CreateBinaryTypeUsage(edm, false);
                case "numeric":
                    Facet scale;
                    if (storeType.Facets.TryGetValue(PrecisionFacetName, false, out facet) && facet.Value != null
                        && storeType.Facets.TryGetValue(ScaleFacetName, false, out scale) && scale.Value != null)
                    {
                        return TypeUsage.CreateDecimalTypeUsage(edm, (byte)facet.Value, (byte)scale.Value);
                    }
                    return TypeUsage.CreateDecimalTypeUsage(edm);
                case "timestamp":
                case "date":
                    return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                case "interval":
                    return TypeUsage.CreateTimeTypeUsage(edm, null);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        // EF (conceptual) type -> store type.
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var primitive = edmType.EdmType as PrimitiveType;
            if (primitive == null)
            {
                throw new ArgumentException("The type " + edmType.EdmType.Name + " has no PostgreSQL store type.");
            }
            Facet facet;
            switch (primitive.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return Default("bool");
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return Default("int2");
                case PrimitiveTypeKind.Int32: return Default("int4");
                case PrimitiveTypeKind.Int64: return Default("int8");
                case PrimitiveTypeKind.Single: return Default("float4");
                case PrimitiveTypeKind.Double: return Default("float8");
                case PrimitiveTypeKind.Guid: return Default("uuid");
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(Store("bytea"), false);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(Store("timestamp"), null);
                case PrimitiveTypeKind.Time: return TypeUsage.CreateTimeTypeUsage(Store("interval"), null);
                case PrimitiveTypeKind.Decimal:
                    Facet scale;
                    if (edmType.Facets.TryGetValue(PrecisionFacetName, false, out facet) && facet.Value != null && !facet.IsUnbounded
                        && edmType.Facets.TryGetValue(ScaleFacetName, false, out scale) && scale.Value != null && !scale.IsUnbounded)
                    {
                        return TypeUsage.CreateDecimalTypeUsage(Store("numeric"), (byte)facet.Value, (byte)scale.Value);
                    }
                    return TypeUsage.CreateDecimalTypeUsage(Store("numeric"));
                case PrimitiveTypeKind.String:
                    if (edmType.Facets.TryGetValue(MaxLengthFacetName, false, out facet) && facet.Value != null && !facet.IsUnbounded)
                    {
                        return TypeUsage.CreateStringTypeUsage(Store("varchar"), true, false, (int)facet.Value);
                    }
                    return TypeUsage.CreateStringTypeUsage(Store("text"), true, false);
                default:
                    throw new NotSupportedException("The type " + primitive.PrimitiveTypeKind + " has no PostgreSQL store type.");
            }
        }

        // LIKE patterns built by EF from constants and parameters use '~' as escape character.
        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '~';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            return argument.Replace("~", "~~").Replace("%", "~%").Replace("_", "~_");
        }

        public override bool SupportsInExpression()
        {
            return true;
        }

        private PrimitiveType Store(string name)
        {
            return StoreTypeNameToStorePrimitiveType[name];
        }

        private TypeUsage Default(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(Store(name));
        }
    }
}
