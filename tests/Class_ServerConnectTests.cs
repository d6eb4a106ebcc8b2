using PeldeNor_Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace PeldeNor.Tests
{
    // Each test starts the PeldeNor_Service stand-in on its real port and calls it through
    // Class_ServerConnect as the main window does.
    public class Class_ServerConnectTests : IDisposable
    {
        const string Success = "ErrorCode : 0x00000000";
        readonly Class_Service Service = new Class_Service(Class_Service.DefaultKey);

        public Class_ServerConnectTests()
        {
            Service.Start();
        }

        public void Dispose()
        {
            // Closing the listener frees port 22000, so the next test's constructor can start a
            // new service on it.
            Service.Stop();
        }

        [Fact]
        public async Task UserJobs_ChangeServiceState()
        {
            Assert.Equal(Success, await Class_ServerConnect.Install_RAMDisk());
            Assert.True(Service.Enabled);

            // The assertion allows exactly two settings, so the trailing & must not add an empty
            // entry.
            Assert.Equal(Success, await Class_ServerConnect.Apply("Size=512&Letter=R&"));
            Assert.Equal(new Dictionary<string, string> { { "Size", "512" }, { "Letter", "R" } }, Service.Settings);

            Assert.Equal(Success, await Class_ServerConnect.SetBackupImagePath(@"D:\RAM Disk\backup.img"));
            Assert.Equal(@"D:\RAM Disk\backup.img", Service.BackupImagePath);
            // &, #, + and % carry meaning in a URL query, so this path checks that they reach the
            // service unchanged.
            Assert.Equal(Success, await Class_ServerConnect.SetBackupImagePath(@"D:\R&D #2\backup+100%.img"));
            Assert.Equal(@"D:\R&D #2\backup+100%.img", Service.BackupImagePath);

            Assert.Equal(Success, await Class_ServerConnect.BackupNow());

            Assert.Equal(Success, await Class_ServerConnect.SetDisable());
            Assert.False(Service.Enabled);
        }

        [Fact]
        public async Task Apply_EmptyData_GoesToBareAddress()
        {
            Assert.Equal("ErrorCode : 0x00000001", await Class_ServerConnect.Apply(""));
        }

        [Fact]
        public async Task ServiceStopped_AnswersFailure()
        {
            Service.Stop();
            // With the listener closed, the request cannot connect, and Class_ServerConnect is
            // expected to return this failure text instead of throwing.
            Assert.Equal("ErrorCode : 0x99999999", await Class_ServerConnect.BackupNow());
        }
    }
}
