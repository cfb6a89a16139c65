// Replacement for the EF6 provider of the package EntityFramework6.Npgsql (not served): Npgsql.NpgsqlServices,
// with only what this program needs. It turns EF6 command trees (queries, inserts, updates, deletes) into
// PostgreSQL SQL (NpgsqlSqlGenerator) and hands the commands on to Npgsql (NpgsqlCommand / NpgsqlFactory).
// Registered in App.config as <provider invariantName="Npgsql" type="Npgsql.NpgsqlServices, MPPA.Stubs" />.
// Database creation, migrations and spatial types are not provided (database initialisation is off).
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure.Interception;
using NpgsqlTypes;

namespace Npgsql
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        private static readonly NpgsqlServices instance = new NpgsqlServices();

        private NpgsqlServices()
        {
            // the program's queries need several open results on one connection (NpgsqlBufferingInterceptor)
            DbInterception.Add(new NpgsqlBufferingInterceptor());
        }

        // EF6 looks the provider up through this static member.
        public static NpgsqlServices Instance
        {
            get { return instance; }
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var generator = new NpgsqlSqlGenerator();
            var command = new NpgsqlCommand();
            command.CommandText = generator.Generate(commandTree);
            command.CommandType = CommandType.Text;

            foreach (var parameter in commandTree.Parameters)
            {
                var npgsqlParameter = new NpgsqlParameter();
                npgsqlParameter.ParameterName = parameter.Key;
                npgsqlParameter.NpgsqlDbType = GetNpgsqlDbType(parameter.Value);
                command.Parameters.Add(npgsqlParameter);
            }
            foreach (var parameter in generator.Parameters)
            {
                command.Parameters.Add(parameter);
            }
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return NpgsqlProviderManifest.Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest();
        }

        internal static NpgsqlDbType GetNpgsqlDbType(TypeUsage type)
        {
            var primitive = type.EdmType as PrimitiveType;
            if (primitive == null)
            {
                throw new NotSupportedException("Parameter of type " + type.EdmType.Name + " is not supported.");
            }
            switch (primitive.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.Time: return NpgsqlDbType.Interval;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                default:
                    throw new NotSupportedException("Parameter of type " + primitive.PrimitiveTypeKind + " is not supported.");
            }
        }
    }
}
