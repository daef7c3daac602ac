/*
 * Seeds the company database with a fixed catalogue of document classes, each linked to the TAG
 * attribute, and inserts only the classes whose name is not yet stored. SeedDocumentClasses runs
 * one guarded block per class. Each block looks up its exact name in the database. When nothing
 * matches, it builds a new ComDocumentClass holding a single ComDocumentClassAttribute and queues
 * it through AddOrUpdate keyed on Name. Nothing is written until the single SaveChanges at the
 * end, so the whole batch is committed together. Rows that already exist are left as they are, and
 * a TAG attribute must already be saved in the database before the method is called.
 */
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Linq;
using AppModel.Company;

namespace AppUow.Company.Migrations
{
  public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
  {
    /// <summary>
    /// Running this twice adds nothing the second time, because each block first asks the database
    /// whether its name exists. The other side of this is that changing a value below, such as a
    /// flag or a naming pattern, only affects databases that do not yet hold that class. Existing
    /// rows keep their stored values and their existing attribute links. Of the 32 classes, the
    /// first four are seeded active and built in. The remaining 28 are seeded inactive, not built
    /// in, and with a file naming pattern.
    /// </summary>
    public void SeedDocumentClasses(CompanyDbContext context)
    {

      // The variable is reused by every block. Each assignment creates a fresh entity, and the
      // previous one is already tracked by the context through AddOrUpdate, so overwriting the
      // variable does not drop it before SaveChanges.
      ComDocumentClass added;

      // The lookup runs as a query against the database, not against the context's pending
      // changes, so it only sees classes saved by earlier runs. That is enough here because every
      // name in this method is different, so no block can be held back by an unsaved one queued
      // earlier. The string here must stay identical to the Name set below. If they drift apart,
      // the guard never matches and the block runs on every seed.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Unclassified") == null)
      {
        // The TAG link is built as a child collection on the new class. Adding the class therefore
        // adds the whole object graph, so the link is inserted along with it.
        added = new ComDocumentClass()
        {
          Name = "Unclassified",
          IsActive = true,
          IsBuiltIn = true,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              // This uses First, not FirstOrDefault. If no attribute named TAG exists in the
              // database, it throws InvalidOperationException and the method stops before
              // SaveChanges, so none of the classes queued so far in this call are written. The
              // query goes to the database, so TAG must have been saved, not merely added to the
              // context. The lookup is repeated in each block, costing one round trip per class
              // that gets inserted.
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        // AddOrUpdate from System.Data.Entity.Migrations matches on Name. The guard above already
        // found no row with this name, so this takes the insert path, and the insert is only
        // queued until SaveChanges.
        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // Task is the one class seeded with ActionOnModification = 3; every other block uses 1. Like
      // Unclassified, it is active, built in and offered for manual selection.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Task") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Task",
          IsActive = true,
          IsBuiltIn = true,
          IsAvailableForManualSelection = true,
          ActionOnModification = 3,
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              // Each block resolves TAG on its own. A database that is missing only some classes
              // still needs TAG present, even when the earlier blocks were skipped.
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);

      }

      // Task Document and TEMPLATE DOCUMENT are the only two classes seeded with
      // IsAvailableForManualSelection = false. Otherwise they are set up like Unclassified.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Task Document") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Task Document",
          IsActive = true,
          IsBuiltIn = true,
          IsAvailableForManualSelection = false,
          ActionOnModification = 1,
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);

      }

      // The name is written in capitals in both the guard and Name. Keep the two literals spelled
      // identically, including case, so the guard keeps finding the row this block inserts.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "TEMPLATE DOCUMENT") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "TEMPLATE DOCUMENT",
          IsActive = true,
          IsBuiltIn = true,
          IsAvailableForManualSelection = false,
          ActionOnModification = 1,
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // From this block on, every class is seeded with IsActive = false and IsBuiltIn = false, is
      // still offered for manual selection, and sets a FileNamingPattern. The four classes above
      // leave FileNamingPattern at the entity's default.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Renewal Letter") == null)
      {
        // Patterns mix bracketed tokens, here [DOCUMENT CREATION DATE] and [DOCUMENT DESCRIPTION],
        // with fixed text between them. For this class the fixed part is "RNL Letter to Client".
        added = new ComDocumentClass()
        {
          Name = "Renewal Letter",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] RNL Letter to Client [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              // The link's own IsBuiltIn stays true even though the class is seeded with IsBuiltIn
              // = false. The two flags are set independently of each other.
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // The parenthesised suffix is part of the key. "Insurer Quote Request (New Business)" is
      // matched as the whole string, so a row holding only the base name would not satisfy this
      // guard.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Insurer Quote Request (New Business)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Insurer Quote Request (New Business)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] INS QTE REQ New Business [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // Proposal (New Business) and Proposal (Application Form), seeded further down, are separate
      // names, so each gets its own row and its own guard.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Proposal (New Business)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Proposal (New Business)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] PROP NB [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // This class has a (Renewal) counterpart further down with a different pattern. The two are
      // independent rows keyed by their full names.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Quotation Client (New Business)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Quotation Client (New Business)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Quote NB [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // The name and the FileNamingPattern are separate literals. Neither is derived from the
      // other, so editing one leaves the other unchanged.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Cover Request Bind Cover (New Business)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Cover Request Bind Cover (New Business)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] COV REQ Blind Cover NB [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }


      // A pattern is stored exactly as written. Nothing in this method checks its tokens or fixed
      // text before saving.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Invoice (New Business)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Invoice (New Business)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] INV NB [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // The Client and Insurer variants of Request More Details differ by one word. Each needs its
      // own matching literal in both its guard and its Name.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Request More Details Client (New Business)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Request More Details Client (New Business)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] REQ More Details Client NB [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // The blocks are independent. If one is skipped because its name already exists, the blocks
      // after it still run their own checks and inserts.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Request More Details Insurer (New Business)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Request More Details Insurer (New Business)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] REQ More Details Insurer [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }


      // This starts the (Renewal) set. It repeats the (New Business) names except for two
      // differences: Insurer Quote Request and Proposal have no renewal entry, and Insurer Renewal
      // Terms has no new-business entry.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Insurer Renewal Terms (Renewal)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Insurer Renewal Terms (Renewal)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Insurer RNL Terms [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }


      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Quotation Client (Renewal)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Quotation Client (Renewal)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Qoute Client RNL [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Cover Request Bind Cover (Renewal)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Cover Request Bind Cover (Renewal)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Cover Request Blind Cover RNL [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }


      // Invoice (Renewal) is independent of Invoice (New Business). On a database that has only
      // one of them, this run adds just the other.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Invoice (Renewal)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Invoice (Renewal)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Invoice RNL [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // The renewal patterns carry the stage as RNL inside their fixed text, as in "Request More
      // Details Client RNL" here.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Request More Details Client (Renewal)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Request More Details Client (Renewal)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Request More Details Client RNL [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Request More Details Insurer (Renewal)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Request More Details Insurer (Renewal)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Request More Details Insurer RNL [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }


      // The three Endorsement classes share the "Endorsement - " prefix in their names but drop
      // the hyphen in their patterns. As with every name here, the hyphen and spaces are part of
      // the matched key.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Endorsement - Extra Premium") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Endorsement - Extra Premium",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Endorsement Extra Premium [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }


      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Endorsement - Refund") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Endorsement - Refund",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Endorsement Refund [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // The "0.00" in this name is plain text. It is compared like any other name string and is
      // not read as a number.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Endorsement - 0.00") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Endorsement - 0.00",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Endorsement 0.00 [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // Closing is the first class whose pattern uses the [DOCUMENT CLASS] token instead of
      // class-specific fixed text. Its pattern string is therefore identical to that of every
      // later class using the same three tokens, and only the Name differs.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Closing") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Closing",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // Insurer Payment, and the two Refund classes after it, reuse the same three-token pattern
      // as Closing.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Insurer Payment") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Insurer Payment",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Client Refund") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Client Refund",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Insurer Refund") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Insurer Refund",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Cancellation") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Cancellation",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // The three Claim classes in this group keep separate names and guards. Any one of them can
      // be inserted while the others already exist.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Claim Acknowledgement") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Claim Acknowledgement",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Claim Notification") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Claim Notification",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Claim Finalisation") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Claim Finalisation",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // Proposal (Application Form) goes back to fixed text in its pattern rather than the
      // [DOCUMENT CLASS] token.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Proposal (Application Form)") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Proposal (Application Form)",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] Proposal Application Form [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "Claim Form") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "Claim Form",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // C OF C is matched with its spaces and capitals exactly as written. It is the last class
      // queued before the save.
      if (context.ComDocumentClasses.FirstOrDefault(p => p.Name == "C OF C") == null)
      {
        added = new ComDocumentClass()
        {
          Name = "C OF C",
          IsActive = false,
          IsBuiltIn = false,
          IsAvailableForManualSelection = true,
          ActionOnModification = 1,
          FileNamingPattern = "[DOCUMENT CREATION DATE] [DOCUMENT CLASS] [DOCUMENT DESCRIPTION]",
          ComDocumentClassAttributes = new List<ComDocumentClassAttribute>()
          {
            new ComDocumentClassAttribute()
            {
              ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
              IsMultiValued = true,
              IsMandatory = false,
              IsBuiltIn = true,
              IsValueAutoManaged = false
            }
          }
        };

        context.ComDocumentClasses.AddOrUpdate(p => p.Name, added);
      }

      // One SaveChanges writes every class queued above, each with its TAG link, in a single call,
      // which EF6 runs inside one transaction by default. If the call fails, none of these classes
      // are stored. When every guard found its name, this method has queued nothing, and the call
      // adds no document classes.
      context.SaveChanges();
    }
  }
}
