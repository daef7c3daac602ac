namespace AppUow.Company.Migrations
{
    /// <summary>
    /// Realiza conversão de banco de dados M00016.
    /// </summary>
    public partial class M00016 : System.Data.Entity.Migrations.DbMigration
    {
        /// <summary>
        /// Realiza a atualização da base de dados.
        /// </summary>
        public override void Up()
        {
        }

        /// <summary>
        /// Desfaz a atualização da base de dados.
        /// </summary>
        public override void Down()
        {
        }
    }
}
