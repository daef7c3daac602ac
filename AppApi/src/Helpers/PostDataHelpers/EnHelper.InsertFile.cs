using System.Data;
using AppApi.Models;
using AppUow.Company;

namespace AppApi.Helpers.PostDataHelpers
{
    public static partial class EnHelper
    {
        /// <summary>
        /// Files the document an EN chunk names, at the place its feature expression gives, with this
        /// helper's attribute values and folder segments (see XmlHelper.InsertFile).
        /// </summary>
        public static void InsertFile(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext, DataTable attributeTable, string databaseQualifier, string expression)
        {
            XmlHelper.InsertFile(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier, expression,
                GetAttributeValue_ByName, ProcessExpression, GetChildComFolder, AddAttributeValueDocument);
        }
    }
}
