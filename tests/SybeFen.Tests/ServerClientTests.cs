using System.Collections.Generic;
using System.Threading.Tasks;
using SybeFen.Functions;
using SybeFen.Models;
using Xunit;

namespace SybeFen.Tests
{
    public class ServerClientTests
    {
        [Fact]
        public async Task Login_AcceptsTheAccountAndRefusesAWrongPassword()
        {
            AuthData.Token = null;
            // A refused login returns 0 and stores no token.
            Assert.Equal(0, await new ServerClient().Login("Login", Stand.Credentials("wrong")));
            Assert.Null(AuthData.Token);

            // A successful login returns 1 and stores the token.
            Assert.Equal(1, await new ServerClient().Login("Login", Stand.Credentials()));
            Assert.False(string.IsNullOrEmpty(AuthData.Token));
        }

        [Fact]
        public async Task TokenControl_KnowsOnlyIssuedTokens()
        {
            Stand.SignIn(false);
            Assert.True(await new ServerClient().TokenControl());

            // A well-formed string that the portal never issued.
            AuthData.Token = "bm90LWEtdG9rZW4=";
            Assert.False(await new ServerClient().TokenControl());
        }

        [Fact]
        public async Task SendAsync_FillsObjectsAndListsAndReportsTheMessage()
        {
            Stand.SignIn(false);
            var client = new ServerClient();

            var (root, ok, _) = await client.SendAsync<Backup>("AddBackupData", new Backup { Name = "r", Path = "/r", BackedupPath = "/r" });
            Assert.True(ok && root.Id > 0);
            var (folders, listOk, _) = await client.SendAsync<List<Backup>>("SubFolderAdd", new List<Backup> { new Backup { Name = "a", Path = "/r/a", BackedupPath = "/r/a" } });
            Assert.True(listOk);
            // The folder was sent without a UstId; the portal links it to the root that was added
            // just before.
            Assert.Equal(root.Id, Assert.Single(folders).UstId);

            AuthData.Token = null;
            // With no token, SendAsync reports failure and a null object, and still passes on the
            // portal's message.
            var (nothing, refused, message) = await new ServerClient().SendAsync<Backup>("AddBackupData", root);
            Assert.False(refused);
            Assert.Null(nothing);
            Assert.False(string.IsNullOrEmpty(message));
        }
    }
}
