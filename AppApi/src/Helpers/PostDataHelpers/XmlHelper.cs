/*
 * Turns XML-spec expressions into values, and creates, maps, updates and finds folders in the
 * company database for that spec. Bracketed templates are filled through a lookup delegate the
 * caller supplies. Nested function expressions are parsed into a node tree and reduced innermost
 * first by EvaluateFunction, whose fetch reads the id/value rows of the attribute table. The
 * folder methods share one layout: IdPath and NamePath are backslash-terminated chains of the
 * parent's path plus the folder's Id or name, Depth is the parent's plus one, and moving or
 * renaming a folder rebases its descendants' paths by replacing the old prefix. The FOLDER LINK
 * STATUS attribute ties them together: CreateFolder adds it for kind 7, the mapping method adds it
 * when missing and sets kind 7, UpdateEntityFolder acts only when it reads Linked, and
 * GetEntityFolder returns only folders that have it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using AppApi.Models;
using AppModel;
using AppModel.Company;
using AppUow.Company;
using AppUow.Helpers;
using Z.EntityFramework.Plus;

namespace AppApi.Helpers.PostDataHelpers
{
  public static partial class XmlHelper
  {
    // ================================================================================

    /// <summary>
    /// This creates a linked list from a parentheses-based mathematical expression.
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="attributeTable"></param>
    /// <returns></returns>
    public static string EvaluateExpression(string expression, DataTable attributeTable)
    {
      // currentnode is the last node placed. Nodes link to their first child through Down, to
      // their next sibling through Right and to their enclosing function through Up, and every
      // sibling shares the same Up.
      ExpressionNode currentnode = null;
      // currentText gathers the characters since the last delimiter: before '(' it is the function
      // name, and before ',' or ')' it is an argument.
      string currentText = null;

      // goDown is true just after '(' so that the next node becomes the first child of the
      // function just opened; after a comma or closing parenthesis it is false, and the next node
      // is appended as a right sibling.
      bool goDown = false;

      // For example, "join(const(a), b)" makes join the root with const as its first child and "a"
      // below const. The first ')' reduces const to "a", "b" is placed as const's sibling, and the
      // last ')' calls join with ["a","b"], giving "ab".
      for (var i = 0; i < expression.Length; i++)
      {
        if (expression[i] == '(' || expression[i] == ')' || expression[i] == ',')
        {
          if (expression[i] == '(')
          {
            // Text before '(' names the function; it is trimmed, and the node stays a Function
            // until its closing parenthesis evaluates it.
            var newnode = new ExpressionNode
            {
              NodeType = EnumExpressionNodeType.Function,
              Value = currentText.Trim()
            };

            if (currentnode != null)
            {
              // A call opened right after its parent's '(' becomes that parent's first child; one
              // that follows a comma becomes a sibling of the previous argument under the same
              // parent.
              if (goDown == true)
              {
                currentnode.Down = newnode;
                newnode.Up = currentnode;
              }
              else
              {
                newnode.Up = currentnode.Up;
                currentnode.Right = newnode;
              }
            }

            currentnode = newnode;

            goDown = true;

          }
          else if (expression[i] == ',')
          {
            // Blank pieces are skipped, so consecutive delimiters such as "),", or a space after a
            // comma, add no empty argument.
            if (!string.IsNullOrWhiteSpace(currentText))
            {
              // While the current node's value is const, as it is right after "const(", the text
              // before the comma is not added as a node.
              if (currentnode.Value?.ToLower() != "const")
              {
                var newnode = new ExpressionNode
                {
                  NodeType = EnumExpressionNodeType.Param,
                  Value = currentText.Trim()
                };

                if (goDown == true)
                {
                  currentnode.Down = newnode;
                  newnode.Up = currentnode;

                  currentnode = newnode;
                }
                else
                {
                  currentnode.Right = newnode;
                  newnode.Up = currentnode.Up;
                  currentnode = newnode;
                }
              }
            }

            goDown = false;
          }
          else
          {
            // A trailing argument before ')' is linked the same way as one before a comma;
            // whitespace-only text adds nothing, so f() and f( ) are evaluated with an empty
            // argument list.
            if (!string.IsNullOrWhiteSpace(currentText))
            {
              var newnode = new ExpressionNode
              {
                NodeType = EnumExpressionNodeType.Param,
                Value = currentText.Trim()
              };

              if (goDown == true)
              {
                currentnode.Down = newnode;
                newnode.Up = currentnode;
                currentnode = newnode;
              }
              else
              {
                currentnode.Right = newnode;
                newnode.Up = currentnode.Up;
                currentnode = newnode;
              }
            }

            // The closing parenthesis belongs to the function above the last placed node, because
            // both a first child and its siblings point Up to it.
            currentnode = currentnode.Up;

            var lst = new List<string>();

            // Arguments are read in order from the first child along the Right links; a nested
            // call that is already reduced to a Param supplies its result value here.
            var currnode = currentnode.Down;

            while (currnode != null)
            {
              lst.Add(currnode.Value);
              currnode = currnode.Right;
            }

            // Overwriting the function node with its result and marking it a Param lets the
            // enclosing call read it as an ordinary argument; its old children stay linked below
            // it but are no longer visited.
            currentnode.Value = EvaluateFunction(currentnode.Value, lst, attributeTable);
            currentnode.NodeType = EnumExpressionNodeType.Param;

            goDown = false;

          }

          currentText = null;

        }
        else
          currentText += expression[i].ToString();
      }

      // The result is the value of the node reached last, which for an expression ending in the
      // outermost ')' is that call's result; characters after the final delimiter are collected
      // but not used.
      var ret = currentnode.Value;

      currentnode = null;
      return ret;
    }


    /// <summary>
    /// Evaluates functions
    /// </summary>
    /// <param name="functionName"></param>
    /// <param name="lst"></param>
    /// <param name="attributeTable"></param>
    /// <returns></returns>
    public static string EvaluateFunction(string functionName, List<string> lst, DataTable attributeTable)
    {
      // Function names match case-insensitively; a name that none of the branches handles returns
      // null.
      string ret = null;

      if (functionName.ToLower() == "const")
      {
        // const is handled by its own if, outside the else-if chain below, so it passes through
        // that chain untouched and returns its first argument.
        ret = lst[0];
      }

      if (functionName.ToLower() == "fetch")
      {
        // The filter is set on the table's shared DefaultView and is not reset after the call.
        // Single quotes are doubled so the argument is compared as one string literal against the
        // id column, and a null argument filters on an empty id.
        attributeTable.DefaultView.RowFilter = "id = '" + (lst[0] ?? string.Empty).Replace("'", "''") + "'";

        if (attributeTable.DefaultView.Count > 0)
        {
          // Only the first matching row is read; a database null converts to an empty string, so
          // null and empty values both come back as null.
          var s = Convert.ToString(attributeTable.DefaultView[0]["value"]);

          if (string.IsNullOrEmpty(s))
          {
            ret = null;
          }
          else
          {
            ret = s;
          }
        }
        else
        {
          ret = null;
        }
      }
      else if (functionName.ToLower() == "join")
      {
        // Arguments are concatenated in order. Because ret starts as null, join with no arguments
        // returns null, and null arguments add nothing.
        for (var i = 0; i < lst.Count; i++)
        {
          ret += lst[i];
        }
      }
      else if (functionName.ToLower() == "comma")
      {
        // The first argument is parsed as an integer count: for example, comma(3) returns ",,,",
        // while a count of zero or less leaves the result null.
        for (var i = Convert.ToInt32(lst[0]); i > 0; i--)
        {
          ret += ",";
        }
      }
      else if (functionName.ToLower() == "ifequalelse")
      {
        // An ordinal comparison of the first two arguments picks the third on a match and the
        // fourth otherwise, e.g. ifequalelse(A,A,yes,no) returns yes; all four arguments must be
        // present.
        if (lst[0] == lst[1])
        {
          ret = lst[2];
        }
        else
        {
          ret = lst[3];
        }
        
      }

      return ret;
    }


    /// <summary>
    /// Given an expression this returns the value
    /// </summary>
    /// <param name="xmlChunkModel"></param>
    /// <param name="companyDbContext"></param>
    /// <param name="attributeTable"></param>
    /// <param name="databaseQualifier"></param>
    /// <param name="expression"></param>
    /// <param name="GetAttributeValue_ByName"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public static string GetValueFromExpression(XmlChunkModel xmlChunkModel, CompanyDbContext companyDbContext,
      DataTable attributeTable,
      string databaseQualifier, string expression,
      Func<XmlChunkModel, CompanyDbContext, DataTable, string, string, string> GetAttributeValue_ByName)
    {
      // Text outside square brackets is copied through, and each bracketed token is replaced by a
      // value from the lookup delegate; for example, "ID-[Code]-X" yields "ID-" plus the Code
      // value plus "-X".
      string ret = null;

      if (expression != null && expression != "")
      {
        var startPos = expression.IndexOf("[", StringComparison.Ordinal);

        while (startPos > -1)
        {
          ret += expression.Substring(0, startPos);

          // The closing bracket is searched from the start of the remaining text, and the
          // remaining text is then cut to what follows it, so each pass consumes one token and the
          // loop ends when no '[' is left.
          var endPos = expression.IndexOf("]", StringComparison.Ordinal);

          var trueExpression = expression.Substring(startPos + 1, endPos - startPos - 1);
          expression = expression.Substring(endPos + 1);

          // A token ending in ')' has the form Name(substring, start, length). The attribute named
          // before the first '(' is looked up, and the arguments between that '(' and the last ')'
          // are split on commas.
          if (trueExpression.EndsWith(")"))
          {
            var posl = trueExpression.IndexOf("(", StringComparison.Ordinal);

            var funcName = trueExpression.Substring(0, posl);

            var attrvalue = GetAttributeValue_ByName.Invoke(xmlChunkModel, companyDbContext, attributeTable,
              databaseQualifier, funcName);

            posl++;

            var posr = trueExpression.LastIndexOf(")", StringComparison.Ordinal);
            var lengthc = posr - posl;

            var m = trueExpression.Substring(posl, lengthc);

            var parms = m.Split(',');

            // substring is the only function accepted, matched case-insensitively after trimming;
            // any other name throws.
            if (string.Equals(parms[0].Trim(), "substring", StringComparison.OrdinalIgnoreCase))
            {
              var intStart = int.Parse(parms[1].Trim());
              var intLength = int.Parse(parms[2].Trim());

              if (attrvalue.Length > intLength)
              {
                // When the value is longer than the requested length, the slice is taken as given:
                // value ABCDEF with [Code(substring, 0, 3)] appends ABC.
                ret += attrvalue.Substring(intStart, intLength);
              }
              else
              {
                ret += attrvalue.Substring(intStart, attrvalue.Length - 2);
              }
            }
            else
            {
              throw new Exception("Unknown function");
            }
          }
          else
          {
            // A plain token is passed whole as the attribute name; a null result appends nothing.
            ret += GetAttributeValue_ByName.Invoke(xmlChunkModel, companyDbContext, attributeTable, databaseQualifier,
              trueExpression);
          }

          startPos = expression.IndexOf("[", StringComparison.Ordinal);
        }

        // Text after the last token is appended unchanged.
        ret += expression;
      }
      else
      {
        // A null or empty expression is returned as it was, without calling the delegate.
        ret = expression;
      }

      return ret;
    }

    // ================================================================================

    /// <summary>
    /// Creates a new folder making the appropriate entries to the database.
    /// </summary>
    /// <param name="xmlChunkModel"></param>
    /// <param name="attributeTable"></param>
    /// <param name="databaseQualifier"></param>
    /// <param name="companyDbContext"></param>
    /// <param name="parentFolder"></param>
    /// <param name="preparedFolderDescription"></param>
    /// <param name="comExternalApplicationCd"></param>
    /// <param name="comFolderCategoryName"></param>
    /// <param name="folderKind"></param>
    /// <param name="comIconId"></param>
    /// <param name="linkStatus"></param>
    /// <returns></returns>
    public static ComFolder CreateFolder(XmlChunkModel xmlChunkModel, DataTable attributeTable,
      string databaseQualifier,
      CompanyDbContext companyDbContext, ComFolder parentFolder, string preparedFolderDescription,
      string comExternalApplicationCd, string comFolderCategoryName, int folderKind, int comIconId,
      string linkStatus)
    {
      //  WARNING!

      // Before you edit this, remember you MUST also edit PopulateComFolderAttributes!
      // This method, should only be used for initial population of data!

      //  WARNING!


      var sysUser = companyDbContext.ComUsers.AsNoTracking().First(p => p.UserName == "System");
      // The System user row must exist, since First throws otherwise; it is the actor for the
      // audit entry and for the attribute population below. The name is cleaned before it goes
      // into Name and NamePath.
      preparedFolderDescription = CompanyRepository.GetCleanValue(preparedFolderDescription);

      // The new folder sits one level below its parent, and its NamePath extends the parent's with
      // its name and a trailing backslash, e.g. parent Root\Sales\ and name East give
      // Root\Sales\East\. The category must exist by name, or First throws.
      var newFolder = new ComFolder
      {
        ParentFolderId = parentFolder.Id,
        Name = preparedFolderDescription,
        FolderKind = folderKind,
        ComFolderCategoryId = companyDbContext.ComFolderCategories.AsNoTracking().First(p => p.Name == comFolderCategoryName).Id,
        ComIconId = comIconId,
        ComExternalApplicationCd = comExternalApplicationCd,
        Depth = parentFolder.Depth + 1,
        IdPath = Guid.NewGuid().ToString(),
        NamePath = parentFolder.NamePath + preparedFolderDescription + "\\",
        ObjectState = 1
      };

      companyDbContext.ComFolders.Add(newFolder);
      // IdPath is built from newFolder.Id, so it is assigned only after this first save.
      companyDbContext.SaveChanges();

      // IdPath is the parent's IdPath plus this folder's Id and a backslash, e.g. parent 1\4\ and
      // Id 9 give 1\4\9\. The entity stays tracked after the save, so this change is written by
      // the next SaveChanges.
      newFolder.IdPath = parentFolder.IdPath + newFolder.Id + "\\";
      // PopulateLinks receives the finished IdPath, so it must run after the line above.
      companyDbContext.PopulateLinks(newFolder.IdPath);

      // Folder kind 7 gets a FOLDER LINK STATUS attribute holding linkStatus; GetEntityFolder
      // returns only folders that have this attribute, and other kinds are created without it.
      if (folderKind == 7)
      {
        var linkStatusAttr = companyDbContext.ComAttributes.AsNoTracking()
          .First(p => p.Name == "FOLDER LINK STATUS");

        var folderLinkStatusAttr = new ComFolderAttribute
        {
          ComAttributeId = linkStatusAttr.Id,
          ComFolderId = newFolder.Id,
          StringValue = linkStatus
        };

        companyDbContext.ComFolderAttributes.Add(folderLinkStatusAttr);
      }

      // A ComFoldersLive row with the same Id is added; GetEntityFolder joins on this table, so a
      // folder without such a row is not found there.
      var folderLive = new ComFolderLive();
      folderLive.Id = newFolder.Id;

      companyDbContext.ComFoldersLive.Add(folderLive);

      // This save writes the new IdPath, the link status attribute and the live row before the
      // audit entry and the attribute population run.
      companyDbContext.SaveChanges();

      //ping audit stuff
      CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.CreatedFolder,
        sysUser.Sid, sysUser.UserName,
        null, null, null, null, null, null,
        newFolder.Id, null, null, null, ObjectTypesEnum.Folder,
        null,
        newFolder.NamePath + '?' + newFolder.IdPath, newFolder.ParentFolderId, null, null, null, null, null, null);
      //to here

      companyDbContext.PopulateComFolderAttributes(newFolder, DateTimeOffset.UtcNow, sysUser.Sid, sysUser.UserName);

      // A final save commits whatever PopulateComFolderAttributes added or changed on the context.
      companyDbContext.SaveChanges();

      return newFolder;
    }


    /// <summary>
    /// Takes an EXISTING folder that was created manually and maps it to an XML spec.
    /// </summary>
    /// <param name="xmlChunkModel"></param>
    /// <param name="attributeTable"></param>
    /// <param name="databaseQualifier"></param>
    /// <param name="companyDbContext"></param>
    /// <param name="parentFolder"></param>
    /// <param name="comFolder"></param>
    /// <param name="preparedFolderDescription"></param>
    /// <param name="comExternalApplicationCd"></param>
    /// <param name="comFolderCategoryName"></param>
    /// <param name="linkStatus"></param>
    /// <param name="setName"></param>
    public static void MapManuallyCreatedFolderToEntity(XmlChunkModel xmlChunkModel,
      DataTable attributeTable,
      string databaseQualifier,
      CompanyDbContext companyDbContext, ComFolder parentFolder, ComFolder comFolder, string preparedFolderDescription,
      string comExternalApplicationCd, string comFolderCategoryName, string linkStatus, bool setName = true)
    {
      // The cleaned description becomes the folder's new name whatever the value of setName.
      preparedFolderDescription = CompanyRepository.GetCleanValue(preparedFolderDescription);

      // Attaching makes the context track comFolder, so the property changes below are written by
      // the SaveChanges near the end; the current depth and paths are captured next because they
      // are overwritten afterwards.
      companyDbContext.ComFolders.Attach(comFolder);

      var comOldDepth = comFolder.Depth;

      var comOldIdPath = comFolder.IdPath;

      var comOldNamePath = comFolder.NamePath;

      //every update happens inside parent’s idpath so lets save its length,

      var oldLength = comOldIdPath.Length;

      //every update happens inside parent’s namepath so lets save its length too,

      var namelength = comOldNamePath.Length;

      // The original parent is kept so that the move check, the link removal and the descendant
      // rebase all compare against the parent as it was before the change.
      var oldParentFolderId = comFolder.ParentFolderId;

      // Only a change of parent rewrites IdPath and Depth; NamePath is rebuilt on every call
      // because the name may change.
      if (comFolder.ParentFolderId != parentFolder.Id)
      {
        comFolder.ParentFolderId = parentFolder.Id;
        comFolder.IdPath = parentFolder.IdPath + comFolder.Id + "\\";
        comFolder.Depth = parentFolder.Depth + 1;
      }

      comFolder.Name = preparedFolderDescription;
      comFolder.NamePath = parentFolder.NamePath + comFolder.Name + "\\";

      var sysUser = companyDbContext.ComUsers.AsNoTracking().First(p => p.UserName == "System");

      //ping audit stuff
      var dbFolder = companyDbContext.ComFolders.AsNoTracking().First(p => p.Id == comFolder.Id);

      // dbFolder is read without tracking, so it still holds the stored name and paths; a rename
      // is audited with the old and new NamePath?IdPath pairs.
      if (dbFolder.Name != comFolder.Name)
      {
        var nameInsteadofAttr = comFolder.NamePath.Substring(0,
          comFolder.NamePath.LastIndexOf("\\", StringComparison.Ordinal));

        nameInsteadofAttr = nameInsteadofAttr.Substring(0,
          nameInsteadofAttr.LastIndexOf("\\", StringComparison.Ordinal));

        CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.RenamedFolder,
          sysUser.Sid, sysUser.UserName,
          null, null, null, null, null, null,
          comFolder.Id, null, null, null, ObjectTypesEnum.Folder,
          null,
          dbFolder.NamePath + '?' + dbFolder.IdPath, comFolder.ParentFolderId, null, null, null, null,
          comFolder.NamePath + '?' + comFolder.IdPath, null);
      }

      //to here

      var folders = companyDbContext.ComFolders
        .Join(companyDbContext.ComFolderLines, folder => folder.Id, folderLine => folderLine.ChildFolderId,
          (folder, folderLine) => new {folder, folderLine})
        .Where(joined => joined.folderLine.ParentFolderId == comFolder.Id && joined.folderLine.ChildFolderId != comFolder.Id)
        .Select(joined => joined.folder);

      // folders selects every folder that ComFolderLines records under this one, excluding the row
      // that pairs the folder with itself, and it runs only when Update is called. On a move,
      // oldParentFolderId.Value requires the folder to have had a parent.
      if (oldParentFolderId != parentFolder.Id)
      {
        companyDbContext.RemoveLinks(oldParentFolderId.Value, comFolder.Id);

        companyDbContext.PopulateLinks(comFolder.ParentFolderId.Value, comFolder.Id);

        // The bulk Update from Z.EntityFramework.Plus runs its SQL immediately, outside
        // SaveChanges, and reads comFolder's already-updated fields, so those fields must be set
        // before this call. Each descendant keeps the part of its path beyond the old prefix: with
        // old IdPath 1\5\9\ (length 6) and new 1\7\9\, child 1\5\9\12\ becomes 1\7\9\12\, and a
        // move from depth 2 to 4 takes a depth-3 child to 5.
        folders.Update(x => new ComFolder()
        {
          Depth = comFolder.Depth + x.Depth - comOldDepth,
          IdPath = comFolder.IdPath + x.IdPath.Substring(oldLength),
          NamePath = comFolder.NamePath + x.NamePath.Substring(namelength),
          ComExternalApplicationCd = comExternalApplicationCd
        });
      }
      else
      {
        // Without a move, only the NamePath prefixes are rebased, using the same old-length cut;
        // the external application code is copied to the descendants in both branches.
        folders.Update(x => new ComFolder()
        {
          NamePath = comFolder.NamePath + x.NamePath.Substring(namelength),
          ComExternalApplicationCd = comExternalApplicationCd
        });
      }

      // The FOLDER NAME attribute row must already exist for this folder. It is tracked, so the
      // new value is saved below, and a differing old value is audited first.
      if (setName)
      {
        //  add the FOLDER NAME for Custom spec no matter what will be its value.

        var attributeFolderName = companyDbContext.ComAttributes.AsNoTracking()
          .First(p => p.Name == "FOLDER NAME");

        var folderAttribute = companyDbContext.ComFolderAttributes
          .First(p => p.ComFolderId == comFolder.Id &&
                      p.ComAttributeId == attributeFolderName.Id);

        if (folderAttribute.StringValue != comFolder.Name)
        {
          CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.RenamedFolder,
            sysUser.Sid, sysUser.UserName,
            null, null, null, null, null, null,
            comFolder.Id, comFolder.Name, null, null, ObjectTypesEnum.Folder,
            attributeFolderName.Name, comFolder.Name, comFolder.ParentFolderId, null, null, null, null, null, null);
        }

        folderAttribute.StringValue = CompanyRepository.GetCleanValue(comFolder.Name);
      }

      //  add the FOLDER LINK STATUS.

      var attributeLinkStatus = companyDbContext.ComAttributes.AsNoTracking()
        .First(p => p.Name == "FOLDER LINK STATUS");

      // The link status row is created only when it is missing, with an audit entry; an existing
      // row keeps its current value, and linkStatus is then not applied.
      var folderLinkAttribute = companyDbContext.ComFolderAttributes
        .FirstOrDefault(p => p.ComFolderId == comFolder.Id &&
                             p.ComAttributeId == attributeLinkStatus.Id);

      if (folderLinkAttribute == null)
      {
        folderLinkAttribute = new ComFolderAttribute
        {
          ComAttributeId = attributeLinkStatus.Id,
          ComFolderId = comFolder.Id,
          StringValue = linkStatus
        };

        companyDbContext.ComFolderAttributes.Add(folderLinkAttribute);

        //ping audit stuff
        CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.RenamedFolder,
          sysUser.Sid, sysUser.UserName,
          null, null, null, null, null, null,
          comFolder.Id, comFolder.Name, null, null, ObjectTypesEnum.Folder,
          attributeLinkStatus.Name, linkStatus, comFolder.ParentFolderId, null, null, null, null, null, null);
        //to here
      }

      //  this is required. without this spec will be ignored.
      comFolder.FolderKind = 7;
      // The folder itself gets the same external application code as its descendants, and the kind
      // 7 set above is the kind for which CreateFolder adds a link status attribute.
      comFolder.ComExternalApplicationCd = comExternalApplicationCd;

      // The category is looked up by name and must exist.
      comFolder.ComFolderCategoryId = companyDbContext.ComFolderCategories.AsNoTracking()
        .First(p => p.Name == comFolderCategoryName).Id;

      // One save writes the attached folder, the name attribute and any new link status row;
      // ApplyFolderCategory runs after it, on the saved folder.
      companyDbContext.SaveChanges();

      //  add the specs

      companyDbContext.ApplyFolderCategory(comFolder);
    }


    /// <summary>
    /// Updates an entity folder
    /// </summary>
    /// <param name="xmlChunkModel"></param>
    /// <param name="attributeTable"></param>
    /// <param name="databaseQualifier"></param>
    /// <param name="companyDbContext"></param>
    /// <param name="parentFolder"></param>
    /// <param name="comFolder"></param>
    /// <param name="preparedFolderDescription"></param>
    /// <returns></returns>
    public static bool UpdateEntityFolder(XmlChunkModel xmlChunkModel,
      DataTable attributeTable,
      string databaseQualifier,
      CompanyDbContext companyDbContext, ComFolder parentFolder, ComFolder comFolder, string preparedFolderDescription)
    {
      var sysUser = companyDbContext.ComUsers.AsNoTracking().First(p => p.UserName == "System");
      // The description is cleaned before the comparison below, so a value that differs only
      // before cleaning does not count as a change.
      preparedFolderDescription = CompanyRepository.GetCleanValue(preparedFolderDescription);

      var attributeLinkStatus = companyDbContext.ComAttributes.AsNoTracking()
        .First(p => p.Name == "FOLDER LINK STATUS");

      // The folder must have a FOLDER LINK STATUS row, since First throws otherwise; only the
      // exact value Linked lets the folder be updated.
      var folderLinkAttribute = companyDbContext.ComFolderAttributes
        .First(p => p.ComFolderId == comFolder.Id &&
                    p.ComAttributeId == attributeLinkStatus.Id);

      if (folderLinkAttribute.StringValue == "Linked")
      {
        // only update if we have to, no point in running an update if we dont need to

        if (comFolder.Name != preparedFolderDescription || comFolder.ParentFolderId != parentFolder.Id)
        {
          // Attaching makes the edits tracked; the old depth and paths are captured before they
          // are overwritten, for use in the descendant rebase.
          companyDbContext.ComFolders.Attach(comFolder);

          var comOldDepth = comFolder.Depth;

          var comOldIdPath = comFolder.IdPath;

          var comOldNamePath = comFolder.NamePath;

          //every update happens inside parent’s idpath so lets save its length,

          var oldLength = comOldIdPath.Length;

          //every update happens inside parent’s namepath so lets save its length too,

          var namelength = comOldNamePath.Length;

          // The descendant query is only built here. It filters on comFolder.Id, which does not
          // change, so it selects the same folders when Update later runs it.
          var folders = companyDbContext.ComFolders
            .Join(companyDbContext.ComFolderLines, folder => folder.Id, folderLine => folderLine.ChildFolderId,
              (folder, folderLine) => new { folder, folderLine })
            .Where(joined => joined.folderLine.ParentFolderId == comFolder.Id && joined.folderLine.ChildFolderId != comFolder.Id)
            .Select(joined => joined.folder);

          var oldParentFolderId = comFolder.ParentFolderId;

          // As in MapManuallyCreatedFolderToEntity, a new parent rewrites IdPath and Depth, and
          // NamePath is always rebuilt from the parent's NamePath.
          if (comFolder.ParentFolderId != parentFolder.Id)
          {
            comFolder.ParentFolderId = parentFolder.Id;
            comFolder.IdPath = parentFolder.IdPath + comFolder.Id + "\\";
            comFolder.Depth = parentFolder.Depth + 1;
          }

          comFolder.Name = preparedFolderDescription;
          comFolder.NamePath = parentFolder.NamePath + comFolder.Name + "\\";


          if (oldParentFolderId != parentFolder.Id)
          {
            {
              companyDbContext.RemoveLinks(oldParentFolderId.Value, comFolder.Id);

              companyDbContext.PopulateLinks(comFolder.ParentFolderId.Value, comFolder.Id);

              // Unlike the mapping method, this rebase leaves ComExternalApplicationCd alone. It
              // runs immediately in the database, so it must follow the assignments above; the
              // move is then audited with the old and new NamePath?IdPath pairs and the old parent
              // id.
              folders.Update(x => new ComFolder()
              {
                Depth = comFolder.Depth + x.Depth - comOldDepth,
                IdPath = comFolder.IdPath + x.IdPath.Substring(oldLength),
                NamePath = comFolder.NamePath + x.NamePath.Substring(namelength),
              });

              //ping audit stuff
              CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.FolderLocationChanged,
                sysUser.Sid, sysUser.UserName,
                null, null, null, null, null, null,
                comFolder.Id, null, null, null, ObjectTypesEnum.Folder,
                null, comOldNamePath + '?' + comOldIdPath, comFolder.ParentFolderId, null,
                null, null, null, comFolder.NamePath + '?' + comFolder.IdPath, oldParentFolderId);
              //to here

            }
          }
          else
          {
              // A rename without a move rebases only NamePath.
              folders.Update(x => new ComFolder()
              {
                NamePath = comFolder.NamePath + x.NamePath.Substring(namelength)
              });
          }

          var attributeFolderName = companyDbContext.ComAttributes.AsNoTracking()
            .First(p => p.Name == "FOLDER NAME");

          // The FOLDER NAME row must exist; a differing stored value is audited before it is
          // overwritten with the cleaned name.
          var folderNameAttribute = companyDbContext.ComFolderAttributes
            .First(p => p.ComFolderId == comFolder.Id &&
                        p.ComAttributeId == attributeFolderName.Id);

          if (folderNameAttribute.StringValue != comFolder.Name)
          {
            //ping audit stuff
            CompanyRepository.AddAuditEntry(companyDbContext.Database, ComActivityTypesEnum.RenamedFolder,
              sysUser.Sid, sysUser.UserName,
              null, null, null, null, null, null,
              comFolder.Id, comFolder.Name, null, null, ObjectTypesEnum.Folder,
              attributeFolderName.Name, comFolder.Name, comFolder.ParentFolderId, null, null, null, null, null, null);
            //to here
          }

          folderNameAttribute.StringValue = CompanyRepository.GetCleanValue(comFolder.Name);

          // This save writes the attached folder and the name attribute; the descendant rows were
          // already changed by the bulk call.
          companyDbContext.SaveChanges();
        }

        // true means the folder is linked, whether or not anything changed; false means it was
        // left alone.
        return true;
      }

      return false;
    }
    // ================================================================================

    /// <summary>
    /// Finds a live folder whose attribute has the given value, optionally below the given parent, and applies its folder category.
    /// </summary>
    /// <param name="companyDbContext"></param>
    /// <param name="parentFolderId"></param>
    /// <param name="attributeName"></param>
    /// <param name="attributeValue"></param>
    /// <returns></returns>
    public static ComFolder GetEntityFolder(CompanyDbContext companyDbContext, long? parentFolderId, string attributeName,
      string attributeValue)
    {
      var atrName = attributeName;
      // The value is cleaned the same way the folder methods clean names before it is matched
      // exactly against StringValue.
      attributeValue = CompanyRepository.GetCleanValue(attributeValue);

      // The attribute must exist by name, or First throws.
      var comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == atrName);

      if (parentFolderId == null)
      {
        // Matches rows of that attribute with exactly the given value, then keeps only folders
        // that also have a ComFoldersLive row; there is no ordering, so which of several matches
        // comes first is not fixed.
        IQueryable<ComFolder> folders = companyDbContext.ComFolderAttributes.AsNoTracking()
          .Where(p => p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue)
          .Join(companyDbContext.ComFolders.AsNoTracking(),
            x => x.ComFolderId,
            y => y.Id,
            (x, y) => new {x, y})
          .Join(companyDbContext.ComFoldersLive.AsNoTracking(),
            h => h.x.ComFolderId,
            z => z.Id,
            (h, z) => h.y);

        var comFolder = folders.FirstOrDefault();

        if (comFolder != null)
        {
          // comAttribute is reused for FOLDER LINK STATUS; a match without such a row, whatever
          // the row's value would be, is treated as not found.
          comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER LINK STATUS");

          var parentAttribute = companyDbContext.ComFolderAttributes
            .FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);

          if (parentAttribute == null)
          {
            comFolder = null;
          }

          // ApplyFolderCategory runs only on a folder that is returned.
          if (comFolder != null)
            companyDbContext.ApplyFolderCategory(comFolder);
        }

        return comFolder;
      }
      else
      {
        // With a parent, the search is the same but limited to folders whose ParentFolderId is
        // that parent, so only direct children match.
        var cfa = companyDbContext.ComFolderAttributes.AsNoTracking()
          .Where(p => p.ComAttributeId == comAttribute.Id && p.StringValue != null && p.StringValue == attributeValue);

        var f1 = companyDbContext.ComFolders.AsNoTracking()
          .Where(p => p.ParentFolderId == parentFolderId);

        f1 = cfa
          .Join(f1,
            x => x.ComFolderId,
            y => y.Id,
            (x, y) => new {x, y})
          .Join(companyDbContext.ComFoldersLive.AsNoTracking(),
            h => h.x.ComFolderId,
            z => z.Id,
            (h, z) => h.y);

        var comFolder = f1.FirstOrDefault();

        if (comFolder != null)
        {
          // The same link status check as in the branch above decides whether the match is
          // returned.
          comAttribute = companyDbContext.ComAttributes.AsNoTracking().First(p => p.Name == "FOLDER LINK STATUS");

          var parentAttribute = companyDbContext.ComFolderAttributes
            .FirstOrDefault(p => p.ComFolderId == comFolder.Id && p.ComAttributeId == comAttribute.Id);

          if (parentAttribute == null)
          {
            comFolder = null;
          }

          if (comFolder != null)
            companyDbContext.ApplyFolderCategory(comFolder);
        }

        return comFolder;
      }
    }
  }

}
