/*
 * Seeds the company database with a fixed set of folder categories, plus the template folder trees
 * for some of them, through one method on the partial migrations configuration. Each category is
 * looked up by Name and created only when missing, always with one TAG attribute. Each creation is
 * saved at once so later steps can use its Id. Template folders for AtoZ, GST Monthly and GST
 * Yearly are added only when that category has no template folders yet. Their IdPath starts as a
 * random Guid string and is rewritten to an Id-based path after the first save. A TAG attribute
 * must already exist whenever a category is created.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using AppModel.Company;

namespace AppUow.Company.Migrations
{
    public partial class CompanyConfiguration : DbMigrationsConfiguration<CompanyDbContext>
    {
        /// <summary>
        /// Runs top to bottom on one context and can be run again. Every block first queries for
        /// its target and creates nothing new when the target is found. There are two exceptions:
        /// the IN- categories get their icon reset, and a row named SF-Account is renamed. The
        /// local cabinetFolder is reused as the current category whose Id keys the template
        /// folders. It is read right after the AtoZ, GST Monthly and GST Yearly blocks, where it
        /// holds either the row found or the entity just saved.
        /// </summary>
        public void SeedFolderCategories(CompanyDbContext context)
        {
            // This existence check keeps reruns from touching existing rows. AddOrUpdate below,
            // keyed on Name, would otherwise overwrite a found category's fields with these seed
            // values. The name comparison runs in the database, so case and collation follow the
            // store's rules.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "SYSTEM FOLDER") == null)
            {
                // Built in, active and hidden from manual selection. No external application code
                // or icon is set for these first categories, so those properties keep their
                // defaults.
                var cat = new ComFolderCategory
                {
                    Name = "SYSTEM FOLDER",
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            // First throws InvalidOperationException when no attribute named TAG
                            // exists, which stops the seed at this point. The TAG attribute must
                            // therefore be in the database before this method runs. The lookup is
                            // a separate query each time a category is created. It is never
                            // evaluated when the category already exists.
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                // AddOrUpdate matches on Name. Because the check above found no match, it inserts
                // cat, and the attribute in its ComFolderCategoryAttributes collection is inserted
                // with it in the same save.
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                // Saving after each category gives it its key right away. Earlier categories stay
                // saved by their own SaveChanges calls even if a later block throws.
                context.SaveChanges();
            }
            // Same pattern as SYSTEM FOLDER; only the Name differs.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "TEMPLATE FOLDER") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "TEMPLATE FOLDER",
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // SITE follows the same pattern and is also kept out of manual selection.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "SITE") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "SITE",
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // CABINET is a category row only; this method attaches no template folders to it.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "CABINET") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "CABINET",
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // Unclassified is the first category seeded with IsAvailableForManualSelection set to
            // true. Flags are only set at creation, so an existing Unclassified row keeps whatever
            // values it already has.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "Unclassified") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "Unclassified",
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = true,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // Unlike the blocks above, the row found here is kept in cabinetFolder. Its Id decides
            // whether the A to Z template folders exist, and new folders are attached to it.
            var cabinetFolder = context.ComFolderCategories.FirstOrDefault(p => p.Name == "AtoZ");
            // FirstOrDefault returns null when no row has exactly this name, which selects the
            // create branch.
            if (cabinetFolder == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "AtoZ",
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = true,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            // The attribute is given no category key of its own. It is linked
                            // through the category's collection when the category is saved.
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                // Pointing cabinetFolder at the new entity lets the same variable serve both
                // branches. The code relies on SaveChanges below having set cat.Id before the
                // template folder query uses it.
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                // This save must come before the template folder check, which filters on
                // cabinetFolder.Id.
                context.SaveChanges();
            }

            // cabinetFolder cannot be null here, since both branches above assign it. The check is
            // all-or-nothing: while even one template folder belongs to this category, none of the
            // 26 letters are added, so missing letters are not put back.
            var exist = context.ComTemplateFolders.Any(p => p.ComFolderCategoryId ==cabinetFolder.Id);
            if (!exist)
            {
                // Twenty-six root folders, A to Z, each at Depth 0 with no parent, icon 2, and a
                // NamePath of the letter plus a backslash, such as "A\". IdPath starts as a fresh
                // Guid string because the final path is built from the Id, which exists only after
                // saving.
                var cfs = new List<ComTemplateFolder>
                {
                    new ComTemplateFolder{Name="A", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="A\\"},
                    new ComTemplateFolder{Name="B", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="B\\"},
                    new ComTemplateFolder{Name="C", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="C\\"},
                    new ComTemplateFolder{Name="D", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="D\\"},
                    new ComTemplateFolder{Name="E", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="E\\"},
                    new ComTemplateFolder{Name="F", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="F\\"},
                    new ComTemplateFolder{Name="G", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="G\\"},
                    new ComTemplateFolder{Name="H", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="H\\"},
                    new ComTemplateFolder{Name="I", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="I\\"},
                    new ComTemplateFolder{Name="J", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="J\\"},
                    new ComTemplateFolder{Name="K", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="K\\"},
                    new ComTemplateFolder{Name="L", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="L\\"},
                    new ComTemplateFolder{Name="M", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="M\\"},
                    new ComTemplateFolder{Name="N", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="N\\"},
                    new ComTemplateFolder{Name="O", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="O\\"},
                    new ComTemplateFolder{Name="P", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="P\\"},
                    new ComTemplateFolder{Name="Q", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="Q\\"},
                    new ComTemplateFolder{Name="R", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="R\\"},
                    new ComTemplateFolder{Name="S", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="S\\"},
                    new ComTemplateFolder{Name="T", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="T\\"},
                    new ComTemplateFolder{Name="U", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="U\\"},
                    new ComTemplateFolder{Name="V", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="V\\"},
                    new ComTemplateFolder{Name="W", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="W\\"},
                    new ComTemplateFolder{Name="X", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="X\\"},
                    new ComTemplateFolder{Name="Y", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="Y\\"},
                    new ComTemplateFolder{Name="Z", ParentFolderId=null, ComIconId=2L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="Z\\"}
                };

                // AddRange and a single SaveChanges insert all 26 together, after which each
                // object in cfs carries its own Id.
                context.ComTemplateFolders.AddRange(cfs);
                context.SaveChanges();
                // A root's IdPath is its own Id followed by a backslash. For example, a folder
                // saved with Id 101 has its Guid replaced by "101\". These changes stay in memory
                // on tracked entities until the SaveChanges after the block.
                foreach (var cf in cfs)
                {
                    cf.IdPath = cf.Id.ToString() + @"\";
                }
            }
            // Writes the rewritten IdPath values. When no folders were added in this run, there is
            // nothing pending for it to write.
            context.SaveChanges();

            // The WB- group adds an external application code and an icon. The icon values used
            // across these application groups are 18, 19, 20 and 28, and each is set only when its
            // row is created.
            if (context.ComFolderCategories.FirstOrDefault(p=>p.Name== "WB-Client") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "WB-Client",
                    ComExternalApplicationCd="WB",
                    ComIconId= 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            // Same attribute settings as every other category in this method:
                            // multi-valued, not mandatory, built in and not auto-managed.
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // WB-PolicyClass and WB-Policy below both use icon 19.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "WB-PolicyClass") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "WB-PolicyClass",
                    ComExternalApplicationCd = "WB",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "WB-Policy") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "WB-Policy",
                    ComExternalApplicationCd = "WB",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // Icon 20, the same value every -Claim category in this method receives.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "WB-Claim") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "WB-Claim",
                    ComExternalApplicationCd = "WB",
                    ComIconId = 20,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // The BA- group has the same shape as WB- with six categories: Client, SubAgent, Memo,
            // Claim, Policy and PolicyClass.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "BA-Client") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "BA-Client",
                    ComExternalApplicationCd = "BA",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // BA-SubAgent shares icon 18 with the -Client entries.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "BA-SubAgent") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "BA-SubAgent",
                    ComExternalApplicationCd = "BA",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // BA-Memo uses icon 19, the value also given to the policy categories.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "BA-Memo") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "BA-Memo",
                    ComExternalApplicationCd = "BA",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // BA-Claim uses icon 20.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "BA-Claim") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "BA-Claim",
                    ComExternalApplicationCd = "BA",
                    ComIconId = 20,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // BA-Policy and BA-PolicyClass below both use icon 19.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "BA-Policy") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "BA-Policy",
                    ComExternalApplicationCd = "BA",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "BA-PolicyClass") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "BA-PolicyClass",
                    ComExternalApplicationCd = "BA",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // cabinetFolder is reloaded by name here. Whatever the blocks above left in it, it now
            // refers to GST Monthly, or null, for the template folder step below.
            cabinetFolder = context.ComFolderCategories.FirstOrDefault(p => p.Name == "GST Monthly");
            if (cabinetFolder == null)
            {
                // Unlike the built-in categories, GST Monthly is created inactive, not built in,
                // available for manual selection and with icon 2. Its TAG attribute is still
                // marked built in.
                var cat = new ComFolderCategory
                {
                    Name = "GST Monthly",
                    IsActive = false,
                    IsBuiltIn = false,
                    IsAvailableForManualSelection = true,
                    ComIconId=2,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                // The category must be saved before the exist check below reads its Id.
                context.SaveChanges();
            }

            // Reuses the exist flag from the AtoZ step. Again, a single existing folder for this
            // category stops all twelve month folders from being added.
            exist = context.ComTemplateFolders.Any(p => p.ComFolderCategoryId == cabinetFolder.Id);
            if (!exist)
            {
                // Twelve root folders covering a July to June cycle. The two-digit prefix keeps
                // them in that order when sorted by name, so "07 January" sorts after "06
                // December". These use icon 6, where the letter folders use 2.
                var cfs = new List<ComTemplateFolder>
                {
                    new ComTemplateFolder{Name="01 July", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="01 July\\"},
                    new ComTemplateFolder{Name="02 August", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="02 August\\"},
                    new ComTemplateFolder{Name="03 September", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="03 September\\"},
                    new ComTemplateFolder{Name="04 October", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="04 October\\"},
                    new ComTemplateFolder{Name="05 November", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="05 November\\"},
                    new ComTemplateFolder{Name="06 December", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="06 December\\"},
                    new ComTemplateFolder{Name="07 January", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="07 January\\"},
                    new ComTemplateFolder{Name="08 February", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="08 February\\"},
                    new ComTemplateFolder{Name="09 March", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="09 March\\"},
                    new ComTemplateFolder{Name="10 April", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="10 April\\"},
                    new ComTemplateFolder{Name="11 May", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="11 May\\"},
                    new ComTemplateFolder{Name="12 June", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="12 June\\"}
                };

                // One save for all twelve, after which each month has the Id its IdPath is rebuilt
                // from.
                context.ComTemplateFolders.AddRange(cfs);
                context.SaveChanges();
                // Same two-step IdPath rewrite as the letter folders, for example "205\" for Id
                // 205. GST Monthly gets month folders only; day folders are created just for GST
                // Yearly further down.
                foreach (var cf in cfs)
                {
                    cf.IdPath = cf.Id.ToString() + @"\";
                }
            }
            
            // Persists the month IdPath values written in the loop above.
            context.SaveChanges();

            // Same reload by name as for GST Monthly, now pointing cabinetFolder at GST Yearly.
            cabinetFolder = context.ComFolderCategories.FirstOrDefault(p => p.Name == "GST Yearly");
            if (cabinetFolder == null)
            {
                // Same settings as GST Monthly apart from the Name.
                var cat = new ComFolderCategory
                {
                    Name = "GST Yearly",
                    IsActive = false,
                    IsBuiltIn = false,
                    IsAvailableForManualSelection = true,
                    ComIconId=2,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // Day folders are created only inside this branch, so they are added only in the run
            // that also creates the GST Yearly month folders.
            exist = context.ComTemplateFolders.Any(p => p.ComFolderCategoryId == cabinetFolder.Id);
            if (!exist)
            {
                // The same month list as GST Monthly, but these folders each receive day
                // subfolders below.
                var cfs = new List<ComTemplateFolder>
                {
                    new ComTemplateFolder{Name="01 July", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="01 July\\"},
                    new ComTemplateFolder{Name="02 August", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="02 August\\"},
                    new ComTemplateFolder{Name="03 September", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="03 September\\"},
                    new ComTemplateFolder{Name="04 October", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="04 October\\"},
                    new ComTemplateFolder{Name="05 November", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="05 November\\"},
                    new ComTemplateFolder{Name="06 December", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="06 December\\"},
                    new ComTemplateFolder{Name="07 January", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="07 January\\"},
                    new ComTemplateFolder{Name="08 February", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="08 February\\"},
                    new ComTemplateFolder{Name="09 March", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="09 March\\"},
                    new ComTemplateFolder{Name="10 April", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="10 April\\"},
                    new ComTemplateFolder{Name="11 May", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="11 May\\"},
                    new ComTemplateFolder{Name="12 June", ParentFolderId=null, ComIconId=6L, Depth=0, IdPath =Guid.NewGuid().ToString(),ComFolderCategoryId=cabinetFolder.Id, NamePath="12 June\\"}
                };

                context.ComTemplateFolders.AddRange(cfs);
                // This save gives each month the Id needed for its own IdPath and for
                // ParentFolderId on each of its days.
                context.SaveChanges();
                // ToList builds a second list holding the same folder objects, so setting IdPath
                // through it changes the instances that were just saved.
                var cfssss = cfs.ToList();
                foreach (var cf in cfssss)
                {
                    // Must run before the day loop. Each day's IdPath is built from cf.IdPath, so
                    // moving this later would prefix the days with the temporary Guid. The month's
                    // new IdPath reaches the database with the first SaveChanges inside the loop.
                    cf.IdPath = cf.Id.ToString() + @"\";

                    // Tries days 1 to 31 and stops early for shorter months. February gets 29
                    // folders, April, June, September and November get 30, and the other seven
                    // months get 31, for 366 day folders in total.
                    for(var i=1;i<32;i++)  
                    {
                        // Reaching 30 in February means days 01 to 29 are done, so the loop ends.
                        // Day 29 is always created, whatever the year.
                        if(i==30&&cf.Name=="08 February")
                        {
                            break;
                        }
                        // The 30-day months stop only on the last pass, so they keep days 01 to
                        // 30.
                        if(i==31)
                        {
                            // Months are recognised only by their exact Name strings. Changing a
                            // name in the list above, such as "12 June", would change how many
                            // days that month gets.
                            if(cf.Name=="12 June"||cf.Name=="03 September"||cf.Name=="05 November"||cf.Name=="10 April" )
                            {
                                break;
                            }
                        }
                        // PadLeft gives two-digit names, so day 5 becomes "05" and the day folders
                        // sort in day order.
                        string dayNumber=i.ToString().PadLeft(2,'0');
                        // Looks for a folder with this name directly under the month. If one is
                        // found, that day is skipped and the existing folder is left as it is.
                        var day=context.ComTemplateFolders.FirstOrDefault(p=>p.ParentFolderId==cf.Id&&p.Name== dayNumber);
                        if(day!=null)
                        {
                            continue;
                        }
                        // A day sits one level below its month, shares its category and uses icon
                        // 4. Its NamePath appends the day to the month's, for example "03
                        // September\05\".
                        day= new ComTemplateFolder
                        {
                            Name=dayNumber,
                            ParentFolderId=cf.Id,
                            ComIconId=4L,
                            ComFolderCategoryId=cf.ComFolderCategoryId,
                            Depth=cf.Depth+1,
                            IdPath=Guid.NewGuid().ToString(),
                            NamePath=cf.NamePath+dayNumber+@"\"
                        };
                        // Each day is added and saved on its own so its Id exists before its
                        // IdPath is built. This makes two saves per day.
                        context.ComTemplateFolders.Add(day);
                        context.SaveChanges();
                        // Chains the month's path with the day's Id. A month with IdPath "40\" and
                        // a day with Id 57 give "40\57\", replacing the temporary Guid.
                        day.IdPath=cf.IdPath + day.Id.ToString() + @"\";
                        // Writes the day's IdPath. On the first day of each month, this call also
                        // writes the month's rewritten IdPath.
                        context.SaveChanges();
                    }
                }
            }
            
            // Writes anything still pending after the GST Yearly step.
            context.SaveChanges();


            // The FT- group: Company uses icon 28, Claimant 18 and Claim 20.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "FT-Company") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "FT-Company",
                    ComExternalApplicationCd = "FT",
                    ComIconId = 28,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // FT-Claimant takes icon 18, the same as the -Client categories.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "FT-Claimant") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "FT-Claimant",
                    ComExternalApplicationCd = "FT",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // FT-Claim uses icon 20.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "FT-Claim") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "FT-Claim",
                    ComExternalApplicationCd = "FT",
                    ComIconId = 20,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // The RC- group mirrors the FT- group's three categories and icons under its own
            // application code.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "RC-Company") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "RC-Company",
                    ComExternalApplicationCd = "RC",
                    ComIconId = 28,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // RC-Claimant uses icon 18.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "RC-Claimant") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "RC-Claimant",
                    ComExternalApplicationCd = "RC",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // RC-Claim uses icon 20.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "RC-Claim") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "RC-Claim",
                    ComExternalApplicationCd = "RC",
                    ComIconId = 20,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // The IN- group behaves differently from the rest. When the category already exists,
            // its ComIconId is reset to the seed value and saved, so each run restores the icon
            // even if it was changed. All other fields of the found row stay as they are.
            cabinetFolder = context.ComFolderCategories.FirstOrDefault(p => p.Name == "IN-Client");
            if (cabinetFolder == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "IN-Client",
                    ComExternalApplicationCd = "IN",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            else
            {
                // The found entity came from this context's own query and is tracked, so changing
                // the property and calling SaveChanges writes the new icon.
                cabinetFolder.ComIconId = 18;
                context.SaveChanges();
            }
            // IN-PolicyClass is created with, or reset to, icon 19.
            cabinetFolder = context.ComFolderCategories.FirstOrDefault(p => p.Name == "IN-PolicyClass");
            if (cabinetFolder == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "IN-PolicyClass",
                    ComExternalApplicationCd = "IN",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            else
            {
                cabinetFolder.ComIconId = 19;
                context.SaveChanges();
            }
            // IN-Policy follows the same create-or-reset pattern, also with icon 19.
            cabinetFolder = context.ComFolderCategories.FirstOrDefault(p => p.Name == "IN-Policy");
            if (cabinetFolder == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "IN-Policy",
                    ComExternalApplicationCd = "IN",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            else
            {
                cabinetFolder.ComIconId = 19;
                context.SaveChanges();
            }

            // IN-Claim is created with, or reset to, icon 20.
            cabinetFolder = context.ComFolderCategories.FirstOrDefault(p => p.Name == "IN-Claim");
            if (cabinetFolder == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "IN-Claim",
                    ComExternalApplicationCd = "IN",
                    ComIconId = 20,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            else
            {
                cabinetFolder.ComIconId = 20;
                context.SaveChanges();
            }

            // The PT- group goes back to create-only behaviour, so existing rows are not touched.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "PT-Client") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "PT-Client",
                    ComExternalApplicationCd = "PT",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // PT-Policy uses icon 19.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "PT-Policy") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "PT-Policy",
                    ComExternalApplicationCd = "PT",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // PT-Claim uses icon 20.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "PT-Claim") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "PT-Claim",
                    ComExternalApplicationCd = "PT",
                    ComIconId = 20,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // The SF- group: all four categories seeded here use icon 18.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "SF-Broker") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "SF-Broker",
                    ComExternalApplicationCd = "SF",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // A category still named SF-Account is renamed in place to SF-AccountRecordType and
            // keeps its Id, icon and attributes. The create-if-missing check for
            // SF-AccountRecordType runs only when no SF-Account row is found.
            cabinetFolder = context.ComFolderCategories.FirstOrDefault(p => p.Name == "SF-Account");
            if(cabinetFolder!=null)
            {
                // The entity was returned by this context's own query, so the rename below is
                // picked up through change tracking when SaveChanges runs.
                context.ComFolderCategories.Attach(cabinetFolder);
                cabinetFolder.Name="SF-AccountRecordType";
                context.SaveChanges();
            }
            else
            {
            // Reached only when no SF-Account exists; the usual create-if-missing check then
            // applies.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "SF-AccountRecordType") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "SF-AccountRecordType",
                    ComExternalApplicationCd = "SF",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            }
            // SF-SteadfastCompany is created only if missing, with icon 18.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "SF-SteadfastCompany") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "SF-SteadfastCompany",
                    ComExternalApplicationCd = "SF",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
			
			// SF-TypeDetail is created only if missing, with icon 18.
			if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "SF-TypeDetail") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "SF-TypeDetail",
                    ComExternalApplicationCd = "SF",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // The GL- group: Client uses icon 18, Licence and Case use 19, and Permission and
            // Event use 20.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "GL-Client") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "GL-Client",
                    ComExternalApplicationCd = "GL",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // GL-Licence uses icon 19.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "GL-Licence") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "GL-Licence",
                    ComExternalApplicationCd = "GL",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // GL-Permission uses icon 20.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "GL-Permission") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "GL-Permission",
                    ComExternalApplicationCd = "GL",
                    ComIconId = 20,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // GL-Case uses icon 19.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "GL-Case") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "GL-Case",
                    ComExternalApplicationCd = "GL",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // GL-Event uses icon 20.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "GL-Event") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "GL-Event",
                    ComExternalApplicationCd = "GL",
                    ComIconId = 20,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }

            // The EN- group: Insured uses icon 18 and Policy uses 19.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "EN-Insured") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "EN-Insured",
                    ComExternalApplicationCd = "EN",
                    ComIconId = 18,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }
            // EN-Policy is created only if missing, with icon 19.
            if (context.ComFolderCategories.FirstOrDefault(p => p.Name == "EN-Policy") == null)
            {
                var cat = new ComFolderCategory
                {
                    Name = "EN-Policy",
                    ComExternalApplicationCd = "EN",
                    ComIconId = 19,
                    IsActive = true,
                    IsBuiltIn = true,
                    IsAvailableForManualSelection = false,
                    ComFolderCategoryAttributes = new List<ComFolderCategoryAttribute>
                    {
                        new ComFolderCategoryAttribute
                        {
                            ComAttributeId = context.ComAttributes.First(p => p.Name == "TAG").Id,
                            IsMultiValued = true,
                            IsMandatory = false,
                            IsBuiltIn = true,
                            IsValueAutoManaged = false
                        }
                    }
                };
                cabinetFolder = cat;
                context.ComFolderCategories.AddOrUpdate(p => p.Name, cat);

                context.SaveChanges();
            }


            // Every block above saves its own changes, so this final call writes only what is
            // still pending on the context.
            context.SaveChanges();
        }
    }
}
