/*
 * Reads the ShowPasswordPolicy system setting from the master database and returns it to
 * authorized callers as an integer.
 */
using AppModel;
using AppModel.Master;
using AppUow.Master;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web.Http;

namespace AppApi.Controllers
{
	[Authorize]
	public class MstSettingsController : ApiController
	{
		protected override void Initialize(System.Web.Http.Controllers.HttpControllerContext controllerContext)
		{
			base.Initialize(controllerContext);
		}

		[HttpGet]
		[ActionName("GetShowPasswordPolicy")]
		public int GetShowPasswordPolicy()
		{
			var showPasswordPolicy = -1;

			using (var db = new MasterDbContext())
			{
				var policyName = MstSystemSettingsEnum.ShowPasswordPolicy.ToString();
				// First throws when no row has this name, and ToInt32 throws on non-numeric text;
				// a null value converts to 0.
				var policy = db.MstSystemSettings.First(p => p.Name == policyName).VariableValue;

				showPasswordPolicy = System.Convert.ToInt32(policy);
			}

			return showPasswordPolicy;
		}
	}
}
