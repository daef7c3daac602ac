namespace AppUow.Company.Migrations
{
    /// <summary>
    /// Atualiza a base de dados, criando índices de acesso.
    /// </summary>
    public partial class M00015 : System.Data.Entity.Migrations.DbMigration
    {
        /// <summary>
        /// Realiza a atualização da base de dados.
        /// </summary>
        public override void Up()
        {
            this.UpExtension();
        }

        /// <summary>
        /// Realiza a atualização da base de dados.
        /// </summary>
        public void UpExtension()
        {
            // Each index leads with ComAttributeId and skips rows where its value column is null,
            // so it covers only the rows holding that kind of value. SQL Server uses a filtered
            // index only when the query's predicate implies the filter, for example an equality or
            // range on that value column.
            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComDocumentAttribute_StringValue] ON [dbo].[ComDocumentAttribute]
             (
                [ComAttributeId] ASC,
                [StringValue] ASC 
             )
             WHERE ([StringValue] IS NOT NULL)");
            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComDocumentAttribute_IntegerValue] ON [dbo].[ComDocumentAttribute]
             (
                [ComAttributeId] ASC,
                [IntegerValue] ASC 
             )
             WHERE ([IntegerValue] IS NOT NULL)");
            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComDocumentAttribute_DateTimeValue] ON [dbo].[ComDocumentAttribute]
             (
                [ComAttributeId] ASC,
                [DateTimeValue] ASC 
             )
             WHERE ([DateTimeValue] IS NOT NULL)");
            Sql(@"CREATE NONCLUSTERED INDEX
             [IFX_ComDocumentAttribute_BooleanValue] ON [dbo].[ComDocumentAttribute]
             (
                [ComAttributeId] ASC,
                [BooleanValue] ASC 
             )
             WHERE ([BooleanValue] IS NOT NULL)");
        }

        /// <summary>
        /// Desfaz a atualização da base de dados.
        /// </summary>
        public void DownExtension()
        {
            // These names must match the ones created in UpExtension exactly, or the rollback
            // fails at the first name it cannot find.
            DropIndex("dbo.ComDocumentAttribute", "IFX_ComDocumentAttribute_StringValue");
            DropIndex("dbo.ComDocumentAttribute", "IFX_ComDocumentAttribute_IntegerValue");
            DropIndex("dbo.ComDocumentAttribute", "IFX_ComDocumentAttribute_DateTimeValue");
            DropIndex("dbo.ComDocumentAttribute", "IFX_ComDocumentAttribute_BooleanValue");
        }

        /// <summary>
        /// Desfaz a atualização da base de dados.
        /// </summary>
        public override void Down()
        {
            this.DownExtension();
        }
    }
}
