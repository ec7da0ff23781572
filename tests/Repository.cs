using System;
using System.Security.Principal;
using System.Threading;
using Xunit;
using ZensaVel.PortalEngine;
using ZensaVel.PortalEngine.PortalFileSystem;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PortalEngine.Tests
{
    /// <summary>
    /// The seeded repository, signed in as the given user, and a fresh folder for each test.
    /// </summary>
    internal static class Repo
    {
        /// <summary>
        /// A null user name gives an identity with an empty name and no roles, which the tests use
        /// as the visitor.
        /// </summary>
        internal static void SignIn(string userName)
        {
            // Runs on every sign-in, so each test starts against the seeded content.
            InitialContent.Install("localhost:8080");
            Thread.CurrentPrincipal = userName == null
                ? new GenericPrincipal(new GenericIdentity(string.Empty), new string[0])
                : new GenericPrincipal(new GenericIdentity(userName), new string[0]);
        }

        internal static Folder Scratch()
        {
            // Creating the folder needs Admin's rights, so the sign-in comes first.
            SignIn("Admin");
            // The "N" format gives 32 hex digits with no hyphens, so every test gets its own
            // folder name.
            return Create<Folder>(Portal.Root, "t" + Guid.NewGuid().ToString("N"));
        }

        internal static T Create<T>(Node parent, string name) where T : Node
        {
            var content = ZensaVel.PortalEngine.Content.Content.CreateNew(typeof(T).Name, parent, name);
            content.ContentHandler.Save();
            // Reloads by id so the caller gets the saved node. The cast throws if the stored type
            // is not T.
            return (T)Node.LoadNode(content.ContentHandler.Id);
        }
    }
}
