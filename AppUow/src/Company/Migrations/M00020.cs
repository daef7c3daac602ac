/*
 * Turns off the stopword list on the full-text indexes of ComFolder and ComDocument, so words
 * normally skipped get indexed. DownExtension is empty, so reverting leaves that setting in place.
 */
namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class M00020 : DbMigration
    {
        public override void Up()
        {
            UpExtension();
        }
        public void UpExtension()
        {
            // suppressTransaction is set because SQL Server rejects ALTER FULLTEXT INDEX inside a
            // user transaction.
            Sql(@"
                ALTER FULLTEXT INDEX ON ComFolder SET STOPLIST = OFF;
                GO
            ", suppressTransaction: true);
            Sql(@"
                ALTER FULLTEXT INDEX ON ComDocument SET STOPLIST = OFF;
                GO
            ", suppressTransaction: true);
        }
        public void DownExtension()
        {
        }
        public override void Down()
        {
            DownExtension();
        }
    }
}
