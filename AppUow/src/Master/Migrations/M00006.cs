/*
 * Holds a place in the migration chain without changing schema; both Up and Down are empty.
 */
using AppModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00006 : DbMigration
    {
        public override void Up()
        {
        }

        public override void Down()
        {
        }
    }
}
