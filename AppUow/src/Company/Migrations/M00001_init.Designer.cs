namespace AppUow.Company.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Builders;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Data.Entity.Migrations.Model;

    public sealed partial class M00001 : DbMigration, IMigrationMetadata {
        private sealed partial class ColumnDefinitions {
            internal ap <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel > BuildColumnSetQ(System.Data.Entity.Migrations.Builders.ColumnBuilder c) {
                var column1 = c.Long(nullable: false, identity: true);
                
                var column2 = c.Long();
                
                var column3 = c.String(nullable: false, maxLength: 255);
                
                var column4 = c.Int(nullable: false, identity: false);
                
                var column5 = c.Long(nullable: false);
                
                var column6 = c.Long(nullable: false);
                
                var column7 = c.String(maxLength: 20);
                
                var column8 = c.Long();
                
                var column9 = c.Int(nullable: false, identity: false);
                
                var column10 = c.String(nullable: false, maxLength: 255, unicode: false);
                
                var column11 = c.String(nullable: false);
                
                var column12 = c.Int(nullable: false, identity: false);
                
                var column13 = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion");
                
                return new ap <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(column1, column2, column3, column4, column5, column6, column7, column8, column9, column10, column11, column12, column13);
            }
            
            internal ar <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> BuildColumnSetR(System.Data.Entity.Migrations.Builders.ColumnBuilder c) {
                var column1 = c.Long(nullable: false, identity: true);
                
                var column2 = c.String(maxLength: 128);
                
                var column3 = c.Long(nullable: false);
                
                var column4 = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion");
                
                return new ar <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(column1, column2, column3, column4);
            }
            
            internal v <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> BuildColumnSetS(System.Data.Entity.Migrations.Builders.ColumnBuilder c) {
                var column1 = c.Long(nullable: false);
                
                var column2 = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion");
                
                return new v <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(column1, column2);
            }
            
            internal at <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> BuildColumnSetT(System.Data.Entity.Migrations.Builders.ColumnBuilder c) {
                var column1 = c.Long(nullable: false, identity: true);
                
                var column2 = c.Long(nullable: false);
                
                var column3 = c.Long(nullable: false);
                
                var column4 = c.String(maxLength: 200);
                
                var column5 = c.DateTimeOffset(precision: 7);
                
                var column6 = c.Long();
                
                var column7 = c.Boolean();
                
                var column8 = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion");
                
                return new at <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(column1, column2, column3, column4, column5, column6, column7, column8);
            }
            
            internal au <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> BuildColumnSetU(System.Data.Entity.Migrations.Builders.ColumnBuilder c) {
                var column1 = c.Long(nullable: false, identity: true);
                
                var column2 = c.String(maxLength: 50);
                
                var column3 = c.String(maxLength: 20);
                
                var column4 = c.Long();
                
                var column5 = c.Boolean(nullable: false);
                
                var column6 = c.Boolean(nullable: false);
                
                var column7 = c.Boolean(nullable: false);
                
                var column8 = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion");
                
                return new au <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(column1, column2, column3, column4, column5, column6, column7, column8);
            }
            
            internal av <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> BuildColumnSetV(System.Data.Entity.Migrations.Builders.ColumnBuilder c) {
                var column1 = c.Long(nullable: false, identity: true);
                
                var column2 = c.Long(nullable: false);
                
                var column3 = c.Long(nullable: false);
                
                var column4 = c.Boolean(nullable: false);
                
                var column5 = c.Boolean(nullable: false);
                
                var column6 = c.Boolean(nullable: false);
                
                var column7 = c.Boolean(nullable: false);
                
                var column8 = c.String();
                
                var column9 = c.Boolean(nullable: false);
                
                var column10 = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion");

                return new av <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(column1, column2, column3, column4, column5, column6, column7, column8, column9, column10);
            }
            
            internal ax <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel> BuildColumnSetW(System.Data.Entity.Migrations.Builders.ColumnBuilder c) {
                var column1 = c.Long(nullable: false);

                var column2 = c.Boolean(nullable: false);

                var column3 = c.String();

                var column4 = c.Boolean(nullable: false);

                var column5 = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion");

                return new ax <System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel, System.Data.Entity.Migrations.Model.ColumnModel>(column1, column2, column3, column4, column5);
            }
        }
    }
}
