using System;
using System.Linq;
using Xunit;
using ZensaVel.PortalEngine;
using ZensaVel.PortalEngine.Content.Approving;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;
using ZensaVel.PortalEngine.PortalFileSystem.Search;
using ZensaVel.PortalEngine.PortalFileSystem.Security;
using ZensaVel.PortalEngine.Schema;
using ContentItem = ZensaVel.PortalEngine.Content.Content;

namespace PortalEngine.Tests
{
    public class QueryTests
    {
        [Fact]
        public void OperatorsTypesAndPagingSelectTheRightNodes()
        {
            var folder = Repo.Scratch();
            var alpha = Repo.Create<Folder>(folder, "Alpha");
            Repo.Create<Page>(alpha, "Beta");
            Repo.Create<File>(alpha, "Gamma.txt");
            Repo.Create<Site>(folder, "Delta");

            Func<Expression[], string[]> names = expressions =>
            {
                var query = new NodeQuery();
                // The trailing "/" limits results to descendants. It leaves out the scratch folder
                // itself and any sibling whose name merely starts with the same text.
                query.Add(new StringExpression(StringAttribute.Path, StringOperator.StartsWith, folder.Path + "/"));
                foreach (var e in expressions)
                    query.Add(e);
                query.Orders.Add(new SearchOrder(StringAttribute.Name, OrderDirection.Asc));
                return query.Execute().Select(n => n.Name).ToArray();
            };
            var folderType = ActiveSchema.NodeTypes["Folder"];

            // A type expression also matches subtypes, so the Site "Delta" counts as a Folder.
            // Passing true on the next line restricts matches to the exact type.
            Assert.Equal(new[] { "Alpha", "Delta" }, names(new Expression[] { new TypeExpression(folderType) }));
            Assert.Equal(new[] { "Alpha" }, names(new Expression[] { new TypeExpression(folderType, true) }));
            Assert.Equal(new[] { "Beta", "Gamma.txt" }, names(new Expression[] { new NotExpression(new ExpressionList(ChainOperator.Or, new TypeExpression(folderType))) }));
            Assert.Equal(new[] { "Beta", "Gamma.txt" }, names(new Expression[] { new IntExpression(IntAttribute.ParentId, ValueOperator.Equal, alpha.Id) }));
            Assert.Equal(new[] { "Gamma.txt" }, names(new Expression[] { new StringExpression(StringAttribute.Name, StringOperator.Contains, "MMA") }));
            // Equality on names ignores case: "beta" finds "Beta".
            Assert.Equal(new[] { "Beta" }, names(new Expression[] { new StringExpression(StringAttribute.Name, StringOperator.Equal, "beta") }));
            Assert.Equal(new[] { "Delta" }, names(new Expression[] { new SearchExpression("\"*elt*\"") }));

            // In descending order the names are Gamma.txt, Delta, Beta, Alpha. Expecting Delta and
            // Beta shows that StartIndex is 1-based.
            var paged = new NodeQuery { StartIndex = 2, PageSize = 2 };
            paged.Add(new StringExpression(StringAttribute.Path, StringOperator.StartsWith, folder.Path + "/"));
            paged.Orders.Add(new SearchOrder(StringAttribute.Name, OrderDirection.Desc));
            Assert.Equal(new[] { "Delta", "Beta" }, paged.Execute().Select(n => n.Name).ToArray());
        }

        [Fact]
        public void ToXmlCarriesTheFullTextTerms()
        {
            var query = new NodeQuery();
            // The angle brackets must survive XML escaping unchanged in the FullText element.
            query.Add(new SearchExpression("type:Page <news>"));
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml(query.ToXml());
            Assert.Equal("type:Page <news>", xml.GetElementsByTagName("FullText")[0].InnerText);
        }
    }

    public class SecurityTests
    {
        [Fact]
        public void InheritedGroupAllowAndUserDenyDecide()
        {
            var folder = Repo.Scratch();
            var child = Repo.Create<Folder>(folder, "Child");
            var editor = (User)Node.LoadNode("/Root/IMS/BuiltIn/Portal/Editor");
            var editors = (Group)Node.LoadNode("/Root/IMS/BuiltIn/Portal/Editors");

            Assert.False(child.Security.HasPermission(editor, PermissionType.Save));
            folder.Security.SetPermission(editors, PermissionType.Save, PermissionValue.Allow);
            Assert.True(child.Security.HasPermission(editor, PermissionType.Save));
            // An explicit Deny for the user on the child overrides the Allow the user's group
            // inherits.
            child.Security.SetPermission(editor, PermissionType.Save, PermissionValue.Deny);
            Assert.False(child.Security.HasPermission(editor, PermissionType.Save));
            // Save granted through the group does not imply SeePermissions.
            Assert.False(child.Security.HasPermission(editor, PermissionType.SeePermissions));

            var entries = child.Security.GetEntries();
            // PermissionValues is indexed by permission id minus one.
            Assert.Contains(entries, e => e.PrincipalId == editors.Id && e.DefinedOnNodeId == folder.Id
                && e.PermissionValues[PermissionType.Save.Id - 1] == PermissionValue.Allow);
            Assert.Contains(entries, e => e.PrincipalId == editor.Id && e.DefinedOnNodeId == child.Id);
            // Entries inherited from the portal root also appear in the child's list.
            Assert.Contains(entries, e => e.DefinedOnNodeId == Portal.Root.Id);
        }

        [Fact]
        public void BreakingInheritanceCopiesTheAncestorsEntriesOnce()
        {
            var folder = Repo.Scratch();
            var child = Repo.Create<Folder>(folder, "Child");
            var grandChild = Repo.Create<Folder>(child, "GrandChild");
            var editors = (Group)Node.LoadNode("/Root/IMS/BuiltIn/Portal/Editors");
            folder.Security.SetPermission(editors, PermissionType.Open, PermissionValue.Allow);

            // Breaking copies the folder's entries onto the child. The grandchild then sees the
            // editors' entry once, not twice.
            child.Security.BreakInheritance(folder.Id);

            Assert.DoesNotContain(child.Security.GetEntries(), e => e.DefinedOnNodeId == folder.Id);
            Assert.Single(grandChild.Security.GetEntries(), e => e.PrincipalId == editors.Id);
            Assert.True(grandChild.Security.HasPermission((User)Node.LoadNode("/Root/IMS/BuiltIn/Portal/Editor"), PermissionType.Open));
        }

        [Fact]
        public void SavingNeedsSaveAndChangingPermissionsNeedsSetPermissions()
        {
            var folder = Repo.Scratch();
            var editors = (Group)Node.LoadNode("/Root/IMS/BuiltIn/Portal/Editors");
            folder.Security.SetPermission(editors, PermissionType.SeePermissions, PermissionValue.Allow);
            var page = Repo.Create<Page>(folder, "Page");

            // Editors may only see permissions here, so each of the following calls must be
            // refused.
            Repo.SignIn("Editor");
            Assert.Throws<UnauthorizedAccessException>(() => page.Save());
            Assert.Throws<UnauthorizedAccessException>(() => page.CheckOut());
            // A refused checkout must leave no lock behind.
            Assert.False(page.Lock.Locked);
            Assert.Throws<UnauthorizedAccessException>(() => page.Security.SetPermission(editors, PermissionType.Save, PermissionValue.Allow));
            Assert.Throws<UnauthorizedAccessException>(() => page.Security.BreakInheritance(folder.Id));
        }
    }

    public class VersioningTests
    {
        [Fact]
        public void CheckOutCheckInPublishAndApproveFollowTheLock()
        {
            var page = Repo.Create<Page>(Repo.Scratch(), "Page");
            // A freshly created page cannot be published before it is checked out.
            Assert.Throws<InvalidOperationException>(() => page.Publish());
            Assert.True(ContentStateMachine.HasCheckOut(page));
            Assert.False(ContentStateMachine.HasCheckIn(page));

            page.CheckOut();
            Assert.Equal(VersionStatus.Locked, page.Version.Status);
            Assert.Equal("Admin", page.Lock.LockedBy.Name);
            Assert.True(ContentStateMachine.HasCheckIn(page) && ContentStateMachine.HasUndoCheckOut(page));
            Assert.False(ContentStateMachine.HasCheckOut(page));

            Repo.SignIn("Editor");
            Assert.False(ContentStateMachine.HasCheckIn(page));
            Assert.Throws<InvalidOperationException>(() => page.CheckIn());
            Repo.SignIn("Admin");

            // Checking in moves 1.0 to draft 1.1. Approval then lifts it to major version 2.0, and
            // the listed versions skip the draft.
            page.CheckIn();
            Assert.False(page.Lock.Locked);
            Assert.Equal("1.1", page.Version.VersionString);
            Assert.Equal(VersionStatus.Draft, page.Version.Status);
            Assert.True(ContentStateMachine.HasPublish(page));

            page.Publish();
            Assert.Equal(VersionStatus.Approving, Node.LoadNode(page.Id).Version.Status);
            page.Approve();
            Assert.Equal("V2_0_Approved", Node.LoadNode(page.Id).Version.ToString());
            Assert.Equal(new[] { "1.0", "2.0" }, Node.GetVersionNumbers(page.Id).Select(v => v.VersionString).ToArray());
        }

        [Fact]
        public void UndoCheckOutDropsTheWorkingVersion()
        {
            var page = Repo.Create<Page>(Repo.Scratch(), "Page");
            page.CheckOut();
            page.Index = 7;
            page.Save();
            // Undoing the checkout discards the saved Index of 7. A second undo with no checkout
            // throws.
            page.UndoCheckOut();

            var stored = Node.LoadNode(page.Id);
            Assert.False(stored.Lock.Locked);
            Assert.Equal(0, stored.Index);
            Assert.Single(Node.GetVersionNumbers(page.Id));
            Assert.Throws<InvalidOperationException>(() => page.UndoCheckOut());
        }

        [Fact]
        public void AnOldVersionSavedBackBecomesTheNewCurrentVersion()
        {
            var folder = Repo.Create<Folder>(Repo.Scratch(), "Old");
            folder.Name = "New";
            folder.Save();
            var versions = Node.GetVersionNumbers(folder.Id);
            Assert.Equal(versions[0].ToString(), VersionNumber.Parse(versions[0].ToString()).ToString());

            // Saving the loaded 1.0 makes it the current version, as 1.2 with the old name. A
            // version that does not exist loads as null.
            Node.LoadNode(folder.Id, VersionNumber.Parse(versions[0].ToString())).Save();

            var current = Node.LoadNode(folder.Id);
            Assert.Equal("Old", current.Name);
            Assert.Equal("1.2", current.Version.VersionString);
            Assert.Null(Node.LoadNode(folder.Id, new VersionNumber(9, 0, VersionStatus.Approved)));
        }
    }

    public class TreeTests
    {
        [Fact]
        public void CopyMoveAndDeleteWorkOnWholeSubtrees()
        {
            var folder = Repo.Scratch();
            var source = Repo.Create<Folder>(folder, "Source");
            Repo.Create<File>(source, "a.txt");
            var target = Repo.Create<Folder>(folder, "Target");

            Node.Copy(source.Path, target.Path);
            Assert.NotNull(Node.LoadNode(target.Path + "/Source/a.txt"));
            Assert.NotNull(Node.LoadNode(source.Path + "/a.txt"));
            // Copying again into the same target fails because "Source" already exists there.
            Assert.Throws<InvalidOperationException>(() => Node.Copy(source.Path, target.Path));

            Node.Move(target.Path, source.Path);
            Assert.NotNull(Node.LoadNode(source.Path + "/Target/Source/a.txt"));
            // Moving a node under its own descendant is refused.
            Assert.Throws<InvalidOperationException>(() => Node.Move(source.Path, source.Path + "/Target"));

            Node.DeletePhysical(source.Path);
            // Deleting the source also removes the target moved under it.
            Assert.Null(Node.LoadNode(target.Id));
            Assert.Empty(folder.Children);
        }
    }

    public class ContentTests
    {
        [Fact]
        public void RequiredAndNumberFieldsAreValidated()
        {
            // An empty name leaves a required field unfilled, so the content is invalid and cannot
            // be saved.
            var content = ContentItem.CreateNew("Page", Repo.Scratch(), string.Empty);
            Assert.False(content.IsValid);
            Assert.Throws<InvalidOperationException>(() => content.Save());

            content.Fields.First(f => f.Name == "Name").Value = "Page";
            // IsExternal only accepts whole numbers.
            content.Fields.First(f => f.Name == "IsExternal").Value = "x";
            Assert.False(content.IsValid);
            Assert.Equal("IsExternal must be a whole number.", content.Fields.First(f => f.Name == "IsExternal").ValidationMessage);

            content.Fields.First(f => f.Name == "IsExternal").Value = "1";
            content.Save();
            Assert.Equal(1, Node.LoadNode(content.ContentHandler.Path).Properties["IsExternal"].Value);
        }

        [Fact]
        public void InstalledContentTypesAreOfferedAndBadDefinitionsRefused()
        {
            Repo.SignIn("Admin");
            // A fresh name per run keeps this install from failing with "installed already".
            var name = "Car" + Guid.NewGuid().ToString("N");
            ContentTypeInstaller.InstallContentType("<ContentType name='" + name + "' parentType='GenericContent' icon='Car'><Fields><Field name='Make' required='true' /></Fields></ContentType>");

            Assert.Contains(name, ContentItem.GetContentTypeNames());
            Assert.Equal("Car", ContentType.GetByName(name).Icon);
            Assert.False(ContentItem.CreateNew(name, Repo.Scratch(), "car").IsValid);
            Assert.Contains("not well-formed", Assert.Throws<ApplicationException>(() => ContentTypeInstaller.InstallContentType("<ContentType")).Message);
            Assert.Contains("Unknown parent", Assert.Throws<ApplicationException>(() => ContentTypeInstaller.InstallContentType("<ContentType name='X1' parentType='Nope' />")).Message);
            Assert.Contains("installed already", Assert.Throws<ApplicationException>(() => ContentTypeInstaller.InstallContentType("<ContentType name='" + name + "' />")).Message);
        }
    }
}
