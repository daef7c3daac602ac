/*
 * Receives XML chunks posted by external applications and writes their data into a company
 * database inside one transaction. The chunk is parsed into a DataSet. When the model's
 * application code is "NA", the company comes from the destination table's targetdb or from the
 * active Windows folder's default company, and NaHelper does the work. Otherwise the company comes
 * from the route's companyId, and the XML's application tag must name an enabled external
 * application of that company before a per-application helper runs. Every outcome is returned as a
 * string starting with "Success:" or "Error:" rather than as an HTTP error.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;

using System.Web.Http;
using System.Web.Http.Controllers;
using System.Transactions;
using System.Net.Http;

using Microsoft.Owin.Security.OAuth;
using Microsoft.AspNet.Identity;

using AppApi.Models;
using AppApi.Helpers.PostDataHelpers;
using AppModel.Company;
using AppModel.Master;
using AppUow;
using AppUow.Master;
using AppUow.Company;
using AppUow.Helpers;

namespace AppApi.Controllers
{
    /// <summary>
    /// Only authenticated callers may post data.
    /// </summary>
    [Authorize]
    public class PostDataController : ApiController
    {
        /// <summary>
        /// Filled by GetComExternalApplication with the matched application row.
        /// </summary>
        private ComExternalApplication _comExternalApplication = null;
        /// <summary>
        /// Must be set from the parsed XML before GetComExternalApplication runs, because that
        /// method reads it.
        /// </summary>
        private DataTable _applicationTable = null;
        /// <summary>
        /// Refers to the same context as the using block's local, so helpers and
        /// GetComExternalApplication query the company database chosen for this request.
        /// </summary>
        private CompanyDbContext _companyDbContext = null;
        private long _companyId;

        protected override void Initialize(HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
            // A missing route value converts to 0, and a non-numeric one throws FormatException
            // before any action runs.
            _companyId = Convert.ToInt64(this.RequestContext.RouteData.Values["companyId"]);
        }

        /// <summary>
        /// Reads the id from the first row of the "application" table and requires an enabled
        /// ComExternalApplication with that Cd in the current company database. It returns the code
        /// and throws on every failure, and ProcessXmlChunk turns the throw into an "Error:"
        /// result.
        /// </summary>
        private string GetComExternalApplication()
        {
            // check for application tag
            if (_applicationTable == null)
            {
                throw new Exception("Missing Application Tag.");
            }
            if (_applicationTable.Rows[0].IsNull("id"))
            {
                throw new Exception("Missing value of Application Id.");
            }

            // check for application id
            string comExternalApplicationCd = _applicationTable.Rows[0]["id"].ToString();
            // Read-only lookup, so nothing is tracked in the transaction's context.
            _comExternalApplication = _companyDbContext.ComExternalApplications.AsNoTracking().FirstOrDefault(p => p.Cd == comExternalApplicationCd);
            if (_comExternalApplication == null)
            {
                throw new Exception("Unknown Application Id: " + comExternalApplicationCd);
            }
            if (_comExternalApplication.IsEnabled == false)
            {
                throw new Exception("Support for Application: " + comExternalApplicationCd + " is not enabled.");
            }
            return comExternalApplicationCd;
        }

        [HttpPost]
        [ActionName("ProcessXmlChunk")]
        public string ProcessXmlChunk(XmlChunkModel xmlChunkModel)
        {
            // A fresh GUID marks each successful call; error paths overwrite this text.
            string result = "Success: " + Guid.NewGuid().ToString();
            try
            {
                // establish a dataset from the xml string
                StringReader stringReader = new StringReader(xmlChunkModel.XmlChunk);
                DataSet dataSet = new DataSet();
                // With no schema given, ReadXml infers tables from element names, so "destination"
                // and "application" elements become the tables read below.
                dataSet.ReadXml(stringReader);

                // Holds the same context instance as the field so the using block disposes it.
                CompanyDbContext companyDbContextTrx;

                // establish which companyDb to get data from .... 
                if (xmlChunkModel.ComExternalApplicationCd == "NA")
                {
                    // If the XML has no destination element this is null; the row access below
                    // then throws, and the catch reports it as an error.
                    DataTable destinationTable = dataSet.Tables["destination"];
                    MstCompany company;

                    // lookup the Windows Folder
                    using (MasterDbContext masterDbContext = new MasterDbContext())
                    {
                        // The folder must match the model's folder id and be active, or the call
                        // stops here.
                        MstNativeWindowsFolder windowsFolder = masterDbContext.MstNativeWindowsFolders.AsNoTracking().FirstOrDefault(p => p.Id == xmlChunkModel.ComExternalApplicationWindowsFolderId && p.IsActive == true);
                        if (windowsFolder == null)
                        {
                            result = "Error: The specified WindowsFolder does not exist or is not active.";
                            return result;
                        }

                        // lookup the company using the destinationtable
                        if (!destinationTable.Rows[0].IsNull("targetdb") && !(destinationTable.Rows[0]["targetdb"].ToString() == ""))
                        {
                            string targetDatabase = destinationTable.Rows[0]["targetdb"].ToString();
                            company = masterDbContext.MstCompanies.FirstOrDefault(p => p.Database == targetDatabase & p.RecordState == (byte)AppModel.CompanyRecordStatesEnum.Live);

                            // use the default company from the windowsfolder
                            if (company == null)
                            {
                                // An unmatched or non-live targetdb falls back to the folder's
                                // default company.
                                long? defaultCompanyId = windowsFolder.MstCompanyId;
                                if (defaultCompanyId == null)
                                {
                                    // nothing we can do
                                    result = "Error: The Company is not specified.";
                                    return result;
                                }

                                company = masterDbContext.MstCompanies.FirstOrDefault(p => p.Id == defaultCompanyId & p.RecordState == (byte)AppModel.CompanyRecordStatesEnum.Live);
                                if (company == null)
                                {
                                    result = "Error: The Company does not exist or is not live.";
                                    return result;
                                }
                            }
                        }
                        else
                        {
                            // use the default company from the windowsfolder
                            long? defaultCompanyId = windowsFolder.MstCompanyId;
                            if (defaultCompanyId == null)
                            {
                                // nothing we can do
                                result = "Error: The Company is not specified.";
                                return result;
                            }

                            company = masterDbContext.MstCompanies.FirstOrDefault(p => p.Id == defaultCompanyId & p.RecordState == (byte)AppModel.CompanyRecordStatesEnum.Live);
                            if (company == null)
                            {
                                result = "Error: The Company does not exist or is not live.";
                                return result;
                            }
                        }
                    }

                    // switch database
                    _companyDbContext = companyDbContextTrx = new CompanyDbContext();
                    // Disposes the company context when processing ends, whether it succeeds or
                    // fails.
                    using (companyDbContextTrx)
                    {
                        // Called with the chosen company's database name before the context is
                        // initialized or opened.
                        ConnectionTools.ChangeDatabase(_companyDbContext, company.Database, "", "", "", false, "CompanyConnectionString", false);
                        // With force set to false, Entity Framework runs the initializer only if
                        // it has not already run for this context type.
                        _companyDbContext.Database.Initialize(false);

                        // use a transaction, on one connection kept open until it completes
                        using (TransactionScope transactionScope = new TransactionScope())
                        {
                            // Opening the connection once keeps all helper work on that one
                            // connection. Without it, Entity Framework opens and closes a
                            // connection per operation, which inside a TransactionScope can
                            // promote the transaction to a distributed one.
                            _companyDbContext.Database.Connection.Open();
                            NaHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, company.Id);
                            // Reached only if the helper did not throw; otherwise disposing the
                            // scope rolls back every write.
                            transactionScope.Complete();
                        }
                    }
                    return result;
                }

                // Stored in the field for GetComExternalApplication to read.
                _applicationTable = dataSet.Tables["application"];
                MstCompany dbCompany;
                using (MasterDbContext masterDbContext = new MasterDbContext())
                {
                    // The company must match the route's companyId and be Live.
                    dbCompany = masterDbContext.MstCompanies.AsNoTracking().FirstOrDefault(p => p.Id == _companyId && p.RecordState == (byte)AppModel.CompanyRecordStatesEnum.Live);
                }
                if (dbCompany == null)
                {
                    result = "Error: The Company does not exist or is not live.";
                    return result;
                }

                // switch database and start a transaction
                _companyDbContext = companyDbContextTrx = new CompanyDbContext();
                using (companyDbContextTrx)
                {
                    ConnectionTools.ChangeDatabase(_companyDbContext, dbCompany.Database, "", "", "", false, "CompanyConnectionString", false);
                    _companyDbContext.Database.Initialize(false);

                    // use a transaction, on one connection kept open until it completes
                    using (TransactionScope transactionScope = new TransactionScope())
                    {
                        _companyDbContext.Database.Connection.Open();
                        // Runs inside the transaction on the open connection because it queries
                        // the company database.
                        string comExternalApplicationCd = GetComExternalApplication();
                        // An enabled code with no branch below runs no helper, yet the scope still
                        // completes and the call reports success.
                        if (comExternalApplicationCd == "WB")
                        {
                            WbHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        else if (comExternalApplicationCd == "BA")
                        {
                            BaHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        else if (comExternalApplicationCd == "FT")
                        {
                            FtHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        else if (comExternalApplicationCd == "RC")
                        {
                            RcHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        else if (comExternalApplicationCd == "IN")
                        {
                            InHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        else if (comExternalApplicationCd == "PT")
                        {
                            PtHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        else if (comExternalApplicationCd == "SF")
                        {
                            SfHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        else if (comExternalApplicationCd == "GL")
                        {
                            GlHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        else if (comExternalApplicationCd == "EN")
                        {
                            EnHelper.ProcessXmlChunk(xmlChunkModel, _companyDbContext, _companyId);
                        }
                        transactionScope.Complete();
                    }
                }
            }
            catch (Exception exception)
            {
                // Unwraps to the innermost exception, so an exception wrapping one that wraps a
                // third reports only the third's message.
                while (exception.InnerException != null)
                {
                    exception = exception.InnerException;
                }
                result = "Error: " + exception.Message;
            }
            // Either the success text or an "Error:" message reaches the caller as a plain string.
            return result;
        }
    }
}
