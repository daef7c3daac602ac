/*
 * Up and Down are both empty, so this step changes no table, index or key.
 */
using AppModel;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace AppUow.Master.Migrations
{
    public partial class M00011 : DbMigration
    {
        public override void Up()
        {
        }

        public override void Down()
        {
        }
    }
}
