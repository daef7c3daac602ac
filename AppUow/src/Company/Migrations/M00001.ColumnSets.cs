/*
 * Defines the column shapes for eleven tables of the first migration. Each method takes the column
 * builder handed to it and returns a tuple of column models, one per column, in positional order.
 * The methods share no state and can be called in any order. Every set ends with a non-null,
 * fixed-length rowversion column marked as a timestamp, which SQL Server updates on each row write
 * and Entity Framework can use as an optimistic concurrency token.
 */
using System;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
namespace AppUow.Company.Migrations
{
    public sealed partial class M00001 : DbMigration, IMigrationMetadata
    {
        private sealed partial class ColumnSets
        {
            /// <summary>
            /// Sets are positional tuples with no member names, so each column is known only by its
            /// Item slot. Inserting or reordering a builder call moves every later column into a
            /// different slot.
            /// </summary>
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComTaskNoteMemo(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // The leading long is a store-generated identity. DateTimeOffset with precision 7
                // maps to datetimeoffset(7). The plain String() call sets no length, so it gets
                // the provider's unbounded string type, while the 128-character string is
                // required.
                return Tuple.Create(c.Long(nullable: false, identity: true), c.Long(nullable: false), c.String(), c.DateTimeOffset(nullable: false, precision: 7), c.String(nullable: false, maxLength: 128), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            /// <summary>
            /// Tuple.Create takes up to eight items directly, so a six-column set like this can
            /// grow by two columns before the tuple must nest a rest element.
            /// </summary>
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComTaskParticipant(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // The 128-character string is optional, while the Boolean and Int columns are
                // non-null and need values on every row.
                return Tuple.Create(c.Long(nullable: false, identity: true), c.Long(nullable: false), c.String(maxLength: 128), c.Boolean(nullable: false), c.Int(nullable: false), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComDocumentVersionBlob(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // Unlike most sets, the leading long is not an identity, so inserts must supply
                // its value. Both middle Binary() calls pass no length or nullability, so those
                // columns stay nullable.
                return Tuple.Create(c.Long(nullable: false), c.Binary(), c.Binary(), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComUserRole(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // Both 128-character strings pass no nullable argument and therefore allow null.
                return Tuple.Create(c.Long(nullable: false, identity: true), c.String(maxLength: 128), c.String(maxLength: 128), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComRole(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // The first column is a required string of up to 128 characters rather than a
                // generated number; the second string is capped at 50.
                return Tuple.Create(c.String(nullable: false, maxLength: 128), c.String(maxLength: 50), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComArchiveDatabase(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // Of the two DateTimeOffset columns only the first is required; the second omits
                // nullable and can hold null.
                return Tuple.Create(c.Long(nullable: false, identity: true), c.String(nullable: false, maxLength: 50), c.DateTimeOffset(nullable: false, precision: 7), c.DateTimeOffset(precision: 7), c.Int(nullable: false), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComExecutable(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // Three columns: identity, an unbounded optional string, then the rowversion.
                return Tuple.Create(c.Long(nullable: false, identity: true), c.String(), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComExecutableVersion(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // Two required longs follow the identity, so neither can be left empty on insert.
                return Tuple.Create(c.Long(nullable: false, identity: true), c.Long(nullable: false), c.Long(nullable: false), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComSolutionVersionComponent(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // This set has the same shape as ComExecutableVersion but is a separate
                // definition, so editing one does not change the other.
                return Tuple.Create(c.Long(nullable: false, identity: true), c.Long(nullable: false), c.Long(nullable: false), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComSolutionVersion(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // Identity, one required long, then the rowversion.
                return Tuple.Create(c.Long(nullable: false, identity: true), c.Long(nullable: false), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
            internal System.Tuple<System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> ComSystemSetting(System.Data.Entity.Migrations.Builders.ColumnBuilder c)
            {
                // As in ComDocumentVersionBlob, the leading long has no identity flag. The two
                // optional strings are capped at 50 and 255 characters.
                return Tuple.Create(c.Long(nullable: false), c.String(maxLength: 50), c.String(maxLength: 255), c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"));
            }
        }
    }
}
