/*
 * Seeds the per-application feature table with a fixed list of rows. Each row is keyed by a value
 * of ComExternalApplicationFeaturesEnum and grouped by a two-letter application code such as WB,
 * BA, FT, RC, IN, PT, SF, GL or EN. For each row the method builds an entity, asks the database
 * whether a row with that Id already exists, and adds the entity to the context only when none is
 * found. Existing rows are therefore left exactly as they are, and the method can be run again
 * without duplicating them. One step differs: a stored row named SF-Account is renamed in place
 * rather than replaced. Nothing reaches the database until the single SaveChanges call at the end,
 * which writes every pending insert and the rename together.
 */
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using AppModel;
using AppModel.Company;

namespace AppUow.Company.Migrations
{
    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
        /// <summary>
        /// Makes one database query per seeded row, plus one lookup by name for the SF-Account
        /// rename, then saves once. Only missing Ids are inserted. Editing a StringValue or
        /// LocationExpression below therefore changes only databases that do not yet hold that Id;
        /// a row already present keeps its stored values until it is changed some other way.
        /// </summary>
        public void SeedExternalApplicationFeatures(CompanyDbContext context)
        {
            // One variable is reused for every row. Reassigning it after Add is harmless because
            // the context keeps its own reference to each added entity. Each lookup lambda also
            // reads the variable at the moment FirstOrDefault runs, which is before the next
            // reassignment.
            ComExternalApplicationFeature externalApplicationFeature;

            // The Id is the enum member cast to long, and the Name is the same member's
            // ToString(). For example, WbClientNamingConvention is stored with the Name
            // "WbClientNamingConvention". Renaming an enum member changes the Name given to newly
            // inserted rows but not to rows already stored.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.WbClientNamingConvention,
                ComExternalApplicationCd = "WB",
                Name = ComExternalApplicationFeaturesEnum.WbClientNamingConvention.ToString(),
                StringValue = @"[WB-ClientCode]#Client#WB-Client#WB-ClientUniqueHandle#[WB-ClientCode]#~WB-Client"
            };
            // FirstOrDefault with this predicate runs a query against the database, not against
            // entities added earlier in this call, so it sees only rows saved before the method
            // began. The check compares by Id alone. A stored row with this Id but a different
            // name, code or value counts as present and is not touched.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                // Add only marks the entity for insertion; the row is written by the SaveChanges
                // call at the end of the method.
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // StringValue is a verbatim (@) string, so each backslash is stored as one literal
            // character. Turning it into a regular string literal would require doubling every
            // backslash to keep the same stored text.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.WbImportClaimLocation,
                ComExternalApplicationCd = "WB",
                Name = ComExternalApplicationFeaturesEnum.WbImportClaimLocation.ToString(),
                StringValue = @"$WB-ClientUniqueHandle\_Claims#Red#Unclassified#FOLDER NAME#_Claims#\[WB-AltClaimNumber]#Claim#WB-Claim#WB-ClaimNumber#[WB-AltClaimNumber]#~WB-Claim"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // This WB policy row's final '#'-separated field lists two names after a single tilde,
            // joined by a comma with no space. The text is stored exactly as written, and this
            // method never parses it.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.WbImportPolicyLocation,
                ComExternalApplicationCd = "WB",
                Name = ComExternalApplicationFeaturesEnum.WbImportPolicyLocation.ToString(),
                StringValue = @"$WB-ClientUniqueHandle\[WB-PolicyClassDescription]#Policy#WB-PolicyClass#WB-PolicyClassDescription#[WB-PolicyClassDescription]#~WB-PolicyClass,WB-Policy"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // The BA client row's fifth '#'-separated field starts with a caret and ends with a
            // comma and a space. That trailing comma and space are part of the stored value, so
            // trimming the literal changes the data that is seeded.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.BaClientNamingConvention,
                ComExternalApplicationCd = "BA",
                Name = ComExternalApplicationFeaturesEnum.BaClientNamingConvention.ToString(),
                StringValue = @"[BA-ClientNo_IDX], [BA-ClientName]#Client#BA-Client#BA-ClientUniqueHandle#^[BA-ClientNo_IDX], #~BA-Client"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            // Besides StringValue, this row sets LocationExpression to the text Const(SubAgents).
            // Rows whose initializer does not mention LocationExpression leave that property
            // unset.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.BaSubAgentNamingConvention,
                ComExternalApplicationCd = "BA",
                Name = ComExternalApplicationFeaturesEnum.BaSubAgentNamingConvention.ToString(),
                StringValue = @"[BA-SubAgentNo_IDX], [BA-SubAgentName]#Client#BA-SubAgent#BA-SubAgentUniqueHandle#[BA-SubAgentNo_IDX], [BA-SubAgentName]#~BA-SubAgent",
                LocationExpression = "Const(SubAgents)"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.BaImportClaimLocation,
                ComExternalApplicationCd = "BA",
                Name = ComExternalApplicationFeaturesEnum.BaImportClaimLocation.ToString(),
                StringValue = @"$BA-ClientUniqueHandle\Claims#Red#Unclassified#FOLDER NAME#Claims#\[BA-ClaimNumber], [?BA-PolicyClassCode], [?BA-Description]#Claim#BA-Claim#BA-ClaimNumber#^[BA-ClaimNumber]#~BA-Claim"
            };
            // The BA claim row contains bracketed tokens with a leading question mark, such as
            // [?BA-PolicyClassCode]. Like every other character in these literals, they are stored
            // verbatim.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            // The memo row has the same shape as the BA claim row, with Memos in place of Claims
            // and Blue in place of Red. It ends with two comma-separated names after the tilde,
            // the same form as the WB policy row.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.BaImportMemoLocation,
                ComExternalApplicationCd = "BA",
                Name = ComExternalApplicationFeaturesEnum.BaImportMemoLocation.ToString(),
                StringValue = @"$BA-ClientUniqueHandle\Memos#Blue#Unclassified#FOLDER NAME#Memos#\[BA-MemoNumber], [?BA-PolicyClassCode], [?BA-Description]#Policy#BA-Memo#BA-MemoNumber#^[BA-MemoNumber]#~BA-Memo,BA-Policy"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            // This row and the next two set only Id, application code and Name. StringValue is
            // left unset, so they are inserted with whatever default the entity gives that
            // property.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.BaImportPolicyDocument,
                ComExternalApplicationCd = "BA",
                Name = ComExternalApplicationFeaturesEnum.BaImportPolicyDocument.ToString()
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.BaImportClaimDocument,
                ComExternalApplicationCd = "BA",
                Name = ComExternalApplicationFeaturesEnum.BaImportClaimDocument.ToString()
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.BaImportPolicyLocation,
                ComExternalApplicationCd = "BA",
                Name = ComExternalApplicationFeaturesEnum.BaImportPolicyLocation.ToString()
            };
            // As with every other row, an existing row with this Id is left alone, even though
            // this seed supplies no StringValue to compare against.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            //FT

            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.FtCompanyNamingConvention,
                ComExternalApplicationCd = "FT",
                Name = ComExternalApplicationFeaturesEnum.FtCompanyNamingConvention.ToString(),
                StringValue = @"[FT-Company], [FT-CompanyCode]#Company#FT-Company#FT-CompanyUniqueHandle#*, [FT-CompanyCode]#~FT-Company"
            };
            // The FT company row's fifth field starts with an asterisk rather than a bracketed
            // token. The RC company row and the SF rows use the same shape.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.FtClaimantLocation,
                ComExternalApplicationCd = "FT",
                Name = ComExternalApplicationFeaturesEnum.FtClaimantLocation.ToString(),
                StringValue = @"$FT-CompanyUniqueHandle\![FT-Surname] [?FT-OtherNameS], [FT-ClaimNumber], [?FT-IncidentDate]#Client#FT-Claimant#FT-ClaimNumber#^[FT-Surname] [?FT-OtherNameS], [FT-ClaimNumber]#~FT-Claimant"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            // The FT claim row repeats the whole FT claimant text up to ~FT-Claimant, then appends
            // a further backslash-separated segment ending in ~FT-Claim. The shared part is
            // written out twice, once in each literal, so editing one literal does not change the
            // other.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.FtClaimLocation,
                ComExternalApplicationCd = "FT",
                Name = ComExternalApplicationFeaturesEnum.FtClaimLocation.ToString(),
                StringValue = @"$FT-CompanyUniqueHandle\![FT-Surname] [?FT-OtherNameS], [FT-ClaimNumber], [?FT-IncidentDate]#Client#FT-Claimant#FT-ClaimNumber#^[FT-Surname] [?FT-OtherNameS], [FT-ClaimNumber]#~FT-Claimant\[FT-ClaimNumber]#Claim#FT-Claim#FT-ClaimNumber#[FT-ClaimNumber]#~FT-Claim"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }


            //RC
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.RcCompanyNamingConvention,
                ComExternalApplicationCd = "RC",
                Name = ComExternalApplicationFeaturesEnum.RcCompanyNamingConvention.ToString(),
                StringValue = @"[RC-Company], [RC-CompanyCode]#Company#RC-Company#RC-CompanyUniqueHandle#*, [RC-CompanyCode]#~RC-Company"
            };
            // The RC block follows the FT pattern with RC token names.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            // Inside the claimant text, token names are uppercase with underscores, such as
            // RC-CLAIM_NUMBER. The handle field and the appended claim segment use RC-ClaimNumber
            // instead. Both spellings are stored exactly as written.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.RcClaimantLocation,
                ComExternalApplicationCd = "RC",
                Name = ComExternalApplicationFeaturesEnum.RcClaimantLocation.ToString(),
                StringValue = @"$RC-CompanyUniqueHandle\![RC-CLAIMANT_LAST_NAME],[?RC-INSURED_NAME], [RC-CLAIM_NUMBER], [?RC-LOSS_DATE]#Client#RC-Claimant#RC-ClaimNumber#^[RC-CLAIMANT_LAST_NAME],[?RC-INSURED_NAME], [RC-CLAIM_NUMBER]#~RC-Claimant"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            // As with FT, the claim row carries a full copy of the claimant row's text before its
            // own appended segment.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.RcClaimLocation,
                ComExternalApplicationCd = "RC",
                Name = ComExternalApplicationFeaturesEnum.RcClaimLocation.ToString(),
                StringValue = @"$RC-CompanyUniqueHandle\![RC-CLAIMANT_LAST_NAME],[?RC-INSURED_NAME], [RC-CLAIM_NUMBER], [?RC-LOSS_DATE]#Client#RC-Claimant#RC-ClaimNumber#^[RC-CLAIMANT_LAST_NAME],[?RC-INSURED_NAME], [RC-CLAIM_NUMBER]#~RC-Claimant\[RC-ClaimNumber]#Claim#RC-Claim#RC-ClaimNumber#[RC-ClaimNumber]#~RC-Claim"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }


            //IN
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.InClientNamingConvention,
                ComExternalApplicationCd = "IN",
                Name = ComExternalApplicationFeaturesEnum.InClientNamingConvention.ToString(),
                StringValue = @"[IN-ClientName], [IN-ClientId]#Client#IN-Client#IN-ClientUniqueHandle#[IN-ClientName], [IN-ClientId]#~IN-Client"
            };
            // The IN client row's first and fifth fields hold the same text, so a change to one
            // would need repeating in the other to keep them identical.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.InImportClaimLocation,
                ComExternalApplicationCd = "IN",
                Name = ComExternalApplicationFeaturesEnum.InImportClaimLocation.ToString(),
                StringValue = @"$IN-ClientUniqueHandle\_Claims#Red#Unclassified#FOLDER NAME#_Claims#IN-Claim"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // The IN policy row's handle field is IN-PolicyClassOfRiskId, while its bracketed
            // display token is [IN-PolicyClassOfRiskName]; both are stored as written.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.InImportPolicyLocation,
                ComExternalApplicationCd = "IN",
                Name = ComExternalApplicationFeaturesEnum.InImportPolicyLocation.ToString(),
                StringValue = @"$IN-ClientUniqueHandle\[IN-PolicyClassOfRiskName]#Policy#IN-PolicyClass#IN-PolicyClassOfRiskId#[IN-PolicyClassOfRiskName]#~IN-PolicyClass,IN-Policy"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // INSubQualifierType holds a single token with no '#' separators, unlike the naming
            // and location rows. Its enum member begins with an uppercase IN, and Name takes that
            // spelling from ToString(), giving "INSubQualifierType".
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.INSubQualifierType,
                ComExternalApplicationCd = "IN",
                Name = ComExternalApplicationFeaturesEnum.INSubQualifierType.ToString(),
                StringValue = @"IN-AuthorisedRepId"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            //PT
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.PtClientNamingConvention,
                ComExternalApplicationCd = "PT",
                Name = ComExternalApplicationFeaturesEnum.PtClientNamingConvention.ToString(),
                StringValue = @"[PT-ClientCode], [?PT-ClientName]#Client#PT-Client#PT-ClientUniqueHandle#^[PT-ClientCode],#~PT-Client"
            };
            // The PT client row's fifth field ends in a comma with no trailing space, unlike the
            // BA client row. Whitespace in these literals is part of the stored value.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.PtImportClaimLocation,
                ComExternalApplicationCd = "PT",
                Name = ComExternalApplicationFeaturesEnum.PtImportClaimLocation.ToString(),
                StringValue = @"$PT-ClientUniqueHandle\Claims#Red#Unclassified#FOLDER NAME#Claims#\[PT-ClaimNumber]#Claim#PT-Claim#PT-ClaimNumber#[PT-ClaimNumber]#~PT-Claim"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // The PT policy row has the same shape as the PT claim row, with Policies, Aqua and
            // PT-PolicyNumber in place of Claims, Red and PT-ClaimNumber.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.PtImportPolicyLocation,
                ComExternalApplicationCd = "PT",
                Name = ComExternalApplicationFeaturesEnum.PtImportPolicyLocation.ToString(),
                StringValue = @"$PT-ClientUniqueHandle\Policies#Aqua#Unclassified#FOLDER NAME#Policies#\[PT-PolicyNumber]#Policy#PT-Policy#PT-PolicyNumber#[PT-PolicyNumber]#~PT-Policy"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            //SF

            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.SfBroker,
                ComExternalApplicationCd = "SF",
                Name = "SF-Broker",
                StringValue = @"[SF-TradingAs]-[SF-AccountId]#Client#SF-Broker#SF-UniqueHandle#*-[SF-AccountId]#~SF-Broker",
                LocationExpression = "JOIN(FETCH(SF-AccountRecordType), COMMA(1), FETCH(SF-AccountStatus), COMMA(1), IFEQUALELSE(FETCH(SF-Country), Australia, FETCH(SF-State), IFEQUALELSE(FETCH(SF-Country), New Zealand, FETCH(SF-Country), IFEQUALELSE(FETCH(SF-Country), Singapore, FETCH(SF-Country), Other))))"
            };
            // The SF rows take Name from a literal such as "SF-Broker" rather than from the enum's
            // ToString(), so the stored name does not follow the enum member's spelling. The
            // broker's long LocationExpression, including the space inside "New Zealand", is
            // stored as one string, and this method does not check its parentheses.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            //change SF-Account to SF-AccountRecordType
            externalApplicationFeature = context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Name == "SF-Account");
            // If a row still named SF-Account exists, it is renamed rather than replaced. It keeps
            // its Id, StringValue and LocationExpression, only the Name changes, and the
            // SfAccountRecordType row is not inserted in this branch. On later runs no row carries
            // the old name, so control goes to the else branch, and the insert then depends only
            // on whether the SfAccountRecordType Id already exists.
            if (externalApplicationFeature != null)
            {
                // The row came from a query on this same context and is already tracked as
                // unchanged, so Attach leaves it as it is. The Name assignment that follows is
                // picked up as a modification when SaveChanges runs.
                context.ComExternalApplicationFeatures.Attach(externalApplicationFeature);
                // The rename is held in memory until the final SaveChanges. If that save fails,
                // the rename is lost along with the inserts.
                externalApplicationFeature.Name = "SF-AccountRecordType";
            }
            else
            {
                // This branch is reached whenever no row is named SF-Account, and the usual
                // insert-if-missing check by Id then decides whether the row is added.
                externalApplicationFeature = new ComExternalApplicationFeature()
                {
                    Id = (long)ComExternalApplicationFeaturesEnum.SfAccountRecordType,
                    ComExternalApplicationCd = "SF",
                    Name = "SF-AccountRecordType",
                    StringValue = @"[SF-AccountName]-[SF-AccountId]#Client#SF-AccountRecordType#SF-UniqueHandle#*-[SF-AccountId]#~SF-AccountRecordType",
                    LocationExpression = @"JOIN(FETCH(SF-AccountRecordType),COMMA(1),FETCH(SF-AccountStatus))"
                };
                if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
                {
                    context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
                }
            }

            // SfSteadfastCompany and SfTypeDetail use the same naming layout as the account record
            // type row; they differ in the type name that follows the tilde.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.SfSteadfastCompany,
                ComExternalApplicationCd = "SF",
                Name = "SF-SteadfastCompany",
                StringValue = @"[SF-AccountName]-[SF-AccountId]#Client#SF-SteadfastCompany#SF-UniqueHandle#*-[SF-AccountId]#~SF-SteadfastCompany",
                LocationExpression = @"JOIN(FETCH(SF-AccountRecordType),COMMA(1),FETCH(SF-AccountStatus))"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // SfTypeDetail's LocationExpression is a single FETCH(...) rather than a JOIN(...) of
            // several fields.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.SfTypeDetail,
                ComExternalApplicationCd = "SF",
                Name = "SF-TypeDetail",
                StringValue = @"[SF-AccountName]-[SF-AccountId]#Client#SF-TypeDetail#SF-UniqueHandle#*-[SF-AccountId]#~SF-TypeDetail",
                LocationExpression = @"FETCH(SF-TypeDetail)"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            //GL

            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.GlDateTimeFormat,
                ComExternalApplicationCd = "GL",
                Name = ComExternalApplicationFeaturesEnum.GlDateTimeFormat.ToString(),
                StringValue = @"dd/MM/yyyy"
            };
            // GlDateTimeFormat stores a .NET custom date format pattern rather than a
            // '#'-separated layout. Here dd is the two-digit day, MM the two-digit month and yyyy
            // the four-digit year. Lowercase mm would mean minutes instead, so the case of each
            // letter matters.
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.GlClientNamingConvention,
                ComExternalApplicationCd = "GL",
                Name = ComExternalApplicationFeaturesEnum.GlClientNamingConvention.ToString(),
                StringValue = @"[GL-AssociateName], [GL-AssociateNo_IDX]#Client#GL-Client#GL-AssociateUniqueHandle#[GL-AssociateNo_IDX]#~GL-Client"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // The licence, permission and permission document rows begin with
            // $GL-AssociateUniqueHandle, $GL-LicenceUniqueHandle and $GL-PermissionUniqueHandle
            // respectively. Renaming any of those tokens means editing every literal that uses it.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.GlImportLicenceLocation,
                ComExternalApplicationCd = "GL",
                Name = ComExternalApplicationFeaturesEnum.GlImportLicenceLocation.ToString(),
                StringValue = @"$GL-AssociateUniqueHandle\[GL-LicenceNumber]#Red#GL-Licence#GL-LicenceNumber#[GL-LicenceNumber]#~GL-Licence"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.GlImportPermissionLocation,
                ComExternalApplicationCd = "GL",
                Name = ComExternalApplicationFeaturesEnum.GlImportPermissionLocation.ToString(),
                StringValue = @"$GL-LicenceUniqueHandle\[GL-PermissionNumber]#Green#GL-Permission#GL-PermissionNumber#[GL-PermissionNumber]#~GL-Permission"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // This document row has three '#'-separated fields, fewer than the naming and location
            // rows; the text is stored unchanged.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.GlImportPermissionDocument,
                ComExternalApplicationCd = "GL",
                Name = ComExternalApplicationFeaturesEnum.GlImportPermissionDocument.ToString(),
                StringValue = @"$GL-PermissionUniqueHandle\[GL-FileName]#Unclassified#[GL-DocDescription]"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // The GL case and event rows set LocationExpression to a Const(...) text, like the BA
            // sub-agent row.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.GlCaseNamingConvention,
                ComExternalApplicationCd = "GL",
                Name = ComExternalApplicationFeaturesEnum.GlCaseNamingConvention.ToString(),
                StringValue = @"[GL-CaseNumber]#Red#GL-Case#GL-CaseUniqueHandle#[GL-CaseNumber]#~GL-Case",
                LocationExpression = @"Const(Cases)"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.GlEventNamingConvention,
                ComExternalApplicationCd = "GL",
                Name = ComExternalApplicationFeaturesEnum.GlEventNamingConvention.ToString(),
                StringValue = @"[GL-EventNumber]#Red#GL-Event#GL-EventUniqueHandle#[GL-EventNumber]#~GL-Event",
                LocationExpression = @"Const(Events)"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            //EN
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.EnInsuredNamingConvention,
                ComExternalApplicationCd = "EN",
                Name = ComExternalApplicationFeaturesEnum.EnInsuredNamingConvention.ToString(),
                StringValue = @"[EN-InsuredName]#Client#EN-Insured#EN-InsuredUniqueHandle#[EN-InsuredName]#~EN-Insured"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // The EN policy row's first field contains [EN-Product], and its fifth field holds the
            // same name without brackets.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.EnImportPolicyLocation,
                ComExternalApplicationCd = "EN",
                Name = ComExternalApplicationFeaturesEnum.EnImportPolicyLocation.ToString(),
                StringValue = @"$EN-InsuredUniqueHandle\[EN-Product]#Yellow#Unclassified#FOLDER NAME#EN-Product#\[EN-PolicyNumber]#Policy#EN-Policy#EN-PolicyNumber#[EN-PolicyNumber]#~EN-Policy"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }
            // The EN policy document row repeats the EN policy location text up to
            // [EN-PolicyNumber], then appends a further backslash segment built from
            // [DOCUMENT_FileName], a token without the EN- prefix used by the other EN tokens.
            externalApplicationFeature = new ComExternalApplicationFeature()
            {
                Id = (long)ComExternalApplicationFeaturesEnum.EnImportPolicyDocument,
                ComExternalApplicationCd = "EN",
                Name = ComExternalApplicationFeaturesEnum.EnImportPolicyDocument.ToString(),
                StringValue = @"$EN-InsuredUniqueHandle\[EN-Product]#Yellow#Unclassified#FOLDER NAME#EN-Product#\[EN-PolicyNumber]\[DOCUMENT_FileName]#Unclassified#[DOCUMENT_FileName]#EN-Policy"
            };
            if (context.ComExternalApplicationFeatures.FirstOrDefault(p => p.Id == externalApplicationFeature.Id) == null)
            {
                context.ComExternalApplicationFeatures.Add(externalApplicationFeature);
            }

            // This single SaveChanges writes all pending inserts and the SF-Account rename. Entity
            // Framework runs SaveChanges inside one transaction, so a failure on any row, such as
            // a key conflict, leaves none of this call's changes saved.
            context.SaveChanges();
        }
    }
}
