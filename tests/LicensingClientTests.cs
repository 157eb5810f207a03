using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarovo.Framework.Common;
using Brarovo.Licensing.Client;
using Brarovo.Licensing.Core;
using Xunit;
using Status = Brarovo.Licensing.Client.GetConnectionsResponse.ResponseStatus;

namespace Brarovo.Tests
{
    public class LicensingClientTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps folders of tests that run in parallel apart.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "brarovo-licence-" + Guid.NewGuid());
        private readonly TestServer server = new TestServer();

        public void Dispose()
        {
            // A test may never write to the folder, so it is deleted only when present.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private ILicenseServiceClient CreateClient(IMainLicenseService service, string license = null)
        {
            var client = LicenseServiceClient.CreateFileCached(folder);
            client.SetMainLicenseService(service);
            // A caller can pass edited licence text; the validity an hour ahead keeps the state
            // valid for the test.
            client.SetLicenseAndRestrictionsState(license ?? TestData.Read("license.xml"), 11, TestData.Read("state.xml"), 22, DateTime.Now.AddHours(1));
            return client;
        }

        private ILicenseServiceClient Reload()
        {
            var client = LicenseServiceClient.CreateFileCached(folder);
            // Always the test server, whichever service the client under test used.
            client.SetMainLicenseService(server);
            return client;
        }

        [Fact]
        public void StoredLicenceAndStateComeBackFromTheFolder()
        {
            var client = CreateClient(server);
            var restored = Reload();
            Assert.Equal(11, restored.LicenseHash);
            Assert.Equal(22, restored.RestrictionsStateHash);
            Assert.True(restored.IsServiceStateValid());
            Assert.Equal("HW-0001", restored.GetLicense().HwId);
            Assert.True(restored.GetLicense().IsFeatureEnabled(4, false));
            // Each call returns a new licence object.
            Assert.NotSame(restored.GetLicense(), restored.GetLicense());
            // The restrictions state records 2 current connections for module 100.
            Assert.Equal(2, restored.GetRestrictionStateSafe(100, RestrictionId.CurrentConnections, 0));

            // Clearing with null texts, zero hashes and a past validity must make a reloaded
            // client treat the state as invalid.
            client.SetLicenseAndRestrictionsState(null, 0, null, 0, DateTime.Now.AddHours(-1));
            var stale = Reload();
            Assert.False(stale.IsServiceStateValid());
            Assert.True(stale.IsModulePresent(100));
            // The module is still reported present, but the restriction now answers the default
            // given.
            Assert.Equal(0, stale.GetRestrictionStateSafe(100, RestrictionId.CurrentConnections, 0));
        }

        [Fact]
        public void ModuleExpiryFollowsTheLicenceAndIsKeptOnceExpired()
        {
            var client = CreateClient(server);
            Assert.Null(client.GetModuleExpireDateTime(ModuleId.Kitchen));
            Assert.Equal(DateTime.MaxValue, client.GetModuleExpireDateTime(ModuleId.Finance));
            // Kitchen gets no date, Finance the open end DateTime.MaxValue, and BackOffice its
            // fixed end date.
            Assert.Equal(new DateTime(2099, 12, 31), client.GetModuleExpireDateTime(ModuleId.BackOffice));
            // The first period not yet over decides: 2001 is over, 2099 is not; an open end never ends.
            Assert.Equal(new DateTime(2099, 12, 31), client.GetModuleExpireDateTime(ModuleId.FrontOfficeFastFood));
            Assert.Equal(DateTime.MaxValue, client.GetModuleExpireDateTime(ModuleId.FrontOfficeTableService));

            Assert.Null(client.GetModuleExpireDateTime(ModuleId.Integration));
            Assert.Null(client.GetModuleExpireDateTime(ModuleId.Delivery));
            // Asking for the expired modules leaves the client's state hash at 0.
            Assert.Equal(0, client.RestrictionsStateHash);
            var restored = Reload();
            // After a reload both expired modules carry an ExpireDate restriction holding a
            // DateTime, so the expiry is kept on disk.
            Assert.IsType<DateTime>(restored.GetRestrictionStateSafe<object>(ModuleId.Integration, RestrictionId.ExpireDate, null));
            Assert.IsType<DateTime>(restored.GetRestrictionStateSafe<object>(ModuleId.Delivery, RestrictionId.ExpireDate, null));
        }

        [Fact]
        public void ConnectionsComeFromTheServerWhenItAnswers()
        {
            var client = CreateClient(new RefusingMainLicenseService());
            Assert.Equal(Status.Unlicensed, client.GetSingularConnections(ModuleId.FrontOfficeTableService).Status);
            Assert.Equal(Status.Unlicensed, client.GetPluralConnection(ModuleId.FrontOfficeTableService, Guid.NewGuid()).Status);
            Assert.Empty(client.GetObtainedConnections());
        }

        [Fact]
        public void ConnectionsComeFromTheLicenceWhenTheServerFails()
        {
            // With the server throwing, the client answers from the licence and state instead.
            server.Fails = true;
            var client = CreateClient(server);
            var refusal = client.GetSingularConnections(ModuleId.Kitchen);
            Assert.Equal(Status.Unlicensed, refusal.Status);
            // The refusal still names the module it was asked for.
            Assert.Equal(ModuleId.Kitchen, refusal.ModuleId);
            Assert.Equal(Status.Expired, client.GetSingularConnections(ModuleId.Integration).Status);
            // The state holds 2 connections for module 100, whose periods valid now allow 2.
            Assert.Equal(Status.Exceeded, client.GetSingularConnections(ModuleId.FrontOfficeFastFood).Status);
            // The table-service module allows 5 connections at this moment.
            Assert.Equal(5, client.GetMaxAllowedConnections(ModuleId.FrontOfficeTableService, DateTime.Now));

            Assert.Equal(Status.Success, client.GetSingularConnections(ModuleId.FrontOfficeTableService).Status);
            Assert.Equal(Status.Success, client.GetSingularConnections(ModuleId.FrontOfficeTableService).Status);
            var clientId = Guid.NewGuid();
            Assert.Equal(Status.Success, client.GetPluralConnection(ModuleId.FrontOfficeTableService, clientId).Status);
            Assert.Equal(Status.Success, client.GetPluralConnection(ModuleId.FrontOfficeTableService, clientId).Status);
            var held = client.GetObtainedConnections();
            // Four successful requests leave only two held connections, all local, one under
            // clientId.
            Assert.Equal(2, held.Length);
            Assert.All(held, c => Assert.True(c.IsLocal));
            Assert.Contains(held, c => c.ConnectionId == clientId);
        }

        [Fact]
        public void HeldConnectionsAndTheirFileStayInStep()
        {
            var client = CreateClient(server);
            Assert.Equal(Status.Success, client.GetSingularConnections(ModuleId.FrontOfficeTableService, ModuleId.Finance).Status);
            // Both modules got a server connection, and a reload finds both in the file.
            Assert.Equal(2, Reload().GetObtainedConnections().Count(c => !c.IsLocal));

            Assert.True(client.TryReleaseConnections(ModuleId.Finance));
            var remaining = Reload().GetObtainedConnections().Single();
            Assert.Equal(ModuleId.FrontOfficeTableService, remaining.ModuleId);
            // Releasing Finance asks the server to release exactly one id and leaves only the
            // table-service connection on disk.
            Assert.Single(server.Released);

            var local = new ConnectionInfo(ModuleId.BackOffice, Guid.NewGuid(), true);
            var remote = new ConnectionInfo(ModuleId.Finance, Guid.NewGuid(), false);
            client.AddObtainedConnections(new[] { local, remote });
            Assert.Equal(3, client.GetObtainedConnections().Length);
            // Three are held in memory but only two reach the file, so the local connection is not
            // written to disk.
            Assert.Equal(2, Reload().GetObtainedConnections().Length);

            client.DeleteObtainedConnections(new[] { remote });
            Assert.DoesNotContain(Reload().GetObtainedConnections(), c => c.ConnectionId == remote.ConnectionId);
            // Deleting a held connection removes it from the file without a release call to the
            // server.
            Assert.Single(server.Released);

            Assert.True(client.TryReleaseConnection(local.ConnectionId));
            // Releasing by id works for a local connection too.
            Assert.Single(client.GetObtainedConnections());

            client.TryReleaseObtainedConnections();
            Assert.Empty(client.GetObtainedConnections());
            Assert.Empty(Reload().GetObtainedConnections());
            // Releasing every held connection empties memory and file and sends the remaining
            // server connection to be released.
            Assert.Contains(remaining.ConnectionId, server.Released);
        }

        [Fact]
        public void SandboxConnectionChecksAndStateAnswerFromServiceLicenceAndState()
        {
            var refused = CreateClient(new RefusingMainLicenseService());
            Assert.False(refused.IsDeveloperSandboxMode());
            Assert.False(refused.IsValidConnectionIdForModule(ModuleId.BackOffice, Guid.NewGuid()));
            // The restrictions state is still read with a refusing service; a module with no
            // recorded value gives the default, here -1.
            Assert.Equal(2, refused.GetRestrictionStateSafe(ModuleId.FrontOfficeFastFood, RestrictionId.CurrentConnections, 0));
            Assert.Equal(-1, refused.GetRestrictionStateSafe(ModuleId.BackOffice, RestrictionId.CurrentConnections, -1));

            server.Sandbox = true;
            Assert.True(CreateClient(server).IsDeveloperSandboxMode());
            var anyHardware = TestData.Read("license.xml").Replace("<hwId>HW-0001</hwId>", "<hwId>0</hwId>");
            // A licence with hardware id 0 turns sandbox mode on even when the service reports it
            // off.
            Assert.True(CreateClient(new RefusingMainLicenseService(), anyHardware).IsDeveloperSandboxMode());

            // A check that fails on the server side lets the connection through.
            server.Fails = true;
            Assert.True(CreateClient(server).IsValidConnectionIdForModule(ModuleId.BackOffice, Guid.NewGuid()));
        }

        private sealed class TestServer : IMainLicenseService
        {
            /// <summary>
            /// Public fields so tests can switch behaviour after the client is created.
            /// </summary>
            public bool Fails;
            public bool Sandbox;
            public readonly List<Guid> Released = new List<Guid>();

            public GetConnectionsResponse GetConnections(IEnumerable<Pair<Guid, int>> connectionAndModuleIds)
            {
                if (Fails)
                    throw new BrarovoException("Licence server unreachable.");
                return new GetConnectionsResponse(Status.Success);
            }

            public void ReleaseConnections(params Guid[] connectionIds)
            {
                // Every released id is kept, so tests can count release calls and check which ids
                // were sent.
                Released.AddRange(connectionIds);
            }

            public bool IsValidConnectionIdForModule(int moduleId, Guid connectionId)
            {
                if (Fails)
                    throw new BrarovoException("Licence server unreachable.");
                return true;
            }

            public bool GetDeveloperSandboxModeInfo()
            {
                return Sandbox;
            }
        }
    }
}
