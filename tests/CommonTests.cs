/*
 * Unit tests for the shared library, each driving one helper and checking its observable output:
 * Modbus frames, files, events, timers, HTTP and pass/fail verdicts. The two helpers, NewTempDir
 * and WaitFor, are shared across the tests. NewTempDir gives each test its own folder. WaitFor
 * lets tests of asynchronous writers poll instead of sleeping a fixed time. Several tests touch
 * static state (SettingHelper, AuthorityHelper, AutoDeleteHelper.Instance) and write next to the
 * program in AppDomain.CurrentDomain.BaseDirectory.
 */
using System.Net;
using System.Text;
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.Common.Model.Authority;
using Calnoren.Common.PubSub;
using Xunit;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Returns a new, empty folder under the system temp path, named with a GUID in "N" form
        /// (32 hex digits, no hyphens), so parallel tests never share files.
        /// </summary>
        internal static string NewTempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "calnoren-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Polls the condition every 50 ms until it holds or ms milliseconds pass (10 s by
        /// default).
        /// </summary>
        internal static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            // One last check after the deadline, so a condition that became true during the final
            // sleep still counts.
            return condition();
        }

        [Fact]
        public void ModbusRtuReadFrameCarriesCrc()
        {
            var frame = new ModbusFrame_Send_RTU(ModbusOrder.Read_HoldingRegister, 0, 1, new List<int>(), 1);
            // Slave 0x01, function 0x03, start address 0x0000, register count 0x0001, then the
            // Modbus CRC-16 sent low byte first (0x84, 0x0A).
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, frame.Frame);
        }

        [Fact]
        public void ModbusReplyParsesRegistersBitsAndExceptions()
        {
            // holding registers 0x0102, 0x0304
            var regs = new ModbusFrame_Receive_RTU(new byte[] { 0x01, 0x03, 0x04, 0x01, 0x02, 0x03, 0x04, 0x00, 0x00 });
            Assert.Equal("", regs.Error);
            Assert.Equal(new List<int> { 0x0102, 0x0304 }, regs.BodyFrame.OpValue.Take(2).ToList());
            // discrete inputs: 0b00000101 -> bit 0 and bit 2 set
            var inputs = new ModbusFrame_Receive_RTU(new byte[] { 0x01, 0x02, 0x01, 0x05, 0x00, 0x00 });
            // The single data byte 0x05 is read least significant bit first, giving inputs 1, 0,
            // 1.
            Assert.Equal("", inputs.Error);
            Assert.Equal(new List<int> { 1, 0, 1 }, inputs.BodyFrame.OpValue.Take(3).ToList());
            // exception reply to a write: illegal data address
            var tcp = new ModbusFrame_Receive_TCP(new byte[] { 0, 1, 0, 0, 0, 3, 1, 0x86, 0x02 });
            Assert.Contains("02", tcp.Error);
        }

        [Fact]
        public void CsvOutputWritesHeaderOnceThenRows()
        {
            var csv = new CSVHelper { BaseDirectory = NewTempDir() };
            csv.CSVOutputAsync("r.csv", "1,2", "a,b").Wait();
            csv.CSVOutputAsync("r.csv", "3,4", "a,b").Wait();
            // Output goes under BaseDirectory in a folder named by today's date as yyyyMMdd.
            var file = Path.Combine(csv.BaseDirectory, DateTime.Now.ToString("yyyyMMdd"), "r.csv");
            Assert.True(WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("3,4")));
            // Blank lines are dropped, so only header and row order are checked: the header "a,b"
            // must appear once even though both calls pass it.
            var lines = File.ReadAllLines(file).Where(l => l.Length > 0).ToList();
            Assert.Equal(new[] { "a,b", "1,2", "3,4" }, lines);
            // a point's row has a column under each of its header's
            var point = new CustomizedPoint(1.5, 2);
            Assert.Equal(point.GetCSVHead().Split(',').Length, point.GetCSVData().Split(',').Length);
        }

        [Fact]
        public void SummaryAnnouncesEachAddWithItsNewPercentages()
        {
            var summary = new SummaryRecord();
            var shown = new List<string>();
            summary.PropertyChanged += (s, e) => shown.Add(string.Join("/", summary.RecordsList.Select(r => r.PercentStr)));
            summary.AddSingleRecordResult("A", true, null, num: 3);
            summary.AddSingleRecordResult("B", true, null);
            // A counts 3 and B counts 1, so the last announcement after B's add is 3/4 = 75.00%
            // and 1/4 = 25.00%.
            Assert.Equal("75.00%/25.00%", shown.Last());
        }

        [Fact]
        public void LoggerWritesDailyFileAndDropsLowerLevels()
        {
            var dir = NewTempDir();
            var logger = new LoggerHelper(dir, "T", LogLevel.Information);
            // Detail ranks below the logger's Information threshold, so this entry must never
            // reach the file while the Error entry does.
            logger.LogAsync(DateTime.Now, LogLevel.Detail, "hidden");
            logger.LogAsync(DateTime.Now, LogLevel.Error, "shown");
            var file = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd"), "Log_T_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
            Assert.True(WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("shown")));
            Assert.DoesNotContain("hidden", File.ReadAllText(file));
        }

        [Fact]
        public void PubSubDeliversToSubscribers()
        {
            var center = new SimplePubSubCenter();
            object got = null;
            center.Subscribe("tag", (s, a, b) => got = $"{a}-{b}");
            center.Publish("tag", 1, "x", false);
            Assert.Equal("1-x", got);
            // After the tag's subscribers are removed, the second publish must leave got at its
            // first value.
            center.RemoveSubscribers("tag");
            center.Publish("tag", 2, "y", false);
            Assert.Equal("1-x", got);
        }

        [Fact]
        public void SettingsSaveToTheProgramFolder()
        {
            // SettingHelper is static, so this writes the shared Setting.json beside the test
            // binaries.
            SettingHelper.SettingInfo.ProgramName = "Calnoren-Test";
            SettingHelper.SaveSettingInfo();
            var json = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setting.json"));
            Assert.Equal("Calnoren-Test", Newtonsoft.Json.JsonConvert.DeserializeObject<SettingInfo>(json).ProgramName);
        }

        [Fact]
        public void AutoDeleteRemovesOldestFoldersOverTheLimit()
        {
            var dir = NewTempDir();
            for (int i = 0; i < 4; i++)
            {
                var sub = Directory.CreateDirectory(Path.Combine(dir, "d" + i));
                File.WriteAllText(Path.Combine(sub.FullName, "f.txt"), "x");
                // The time is set after the file is written, because creating the file updates the
                // folder's own last write time. The four folders end up 10, 9, 8 and 7 days old.
                sub.LastWriteTime = DateTime.Now.AddDays(i - 10);
            }
            // a second folder's oldest subfolder moves to the destination
            string folder2 = NewTempDir(), destination = NewTempDir();
            foreach (var name in new[] { "old", "new" })
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder2, name)).FullName, "f.txt"), name);
            // Only "old" is backdated one day, so it is the oldest subfolder and the one expected
            // to move.
            Directory.SetLastWriteTime(Path.Combine(folder2, "old"), DateTime.Now.AddDays(-1));
            // 2.4 MB in files under 1 MB each, over a limit of 1 MB
            var sized = NewTempDir();
            // i / 2 puts 0.log and 1.log in s0 and 2.log and 3.log in s1, four files of 600 KB
            // each.
            for (int i = 0; i < 4; i++)
                File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(sized, "s" + i / 2)).FullName, i + ".log"), new byte[600 * 1024]);
            var set = new TestDeleteSet { DeleteOptions = new List<AutoDeleteSetOption> {
                new AutoDeleteSetOption { Folder = dir, FolderNumLimit = 2, IsDeleteWhenStart = true },
                new AutoDeleteSetOption { Folder = NewTempDir(), Folder2 = folder2, DestinationFolder = destination, FolderNumLimit = 1, IsDeleteWhenStart = true },
                new AutoDeleteSetOption { Folder = sized, FolderSizeLimit = 1, IsDeleteWhenStart = true } } };
            AutoDeleteHelper.Instance.SetDeleteOption(set);
            AutoDeleteHelper.Instance.Start();
            // With a limit of two folders, the two oldest (d0, d1) must go and d2, d3 stay.
            Assert.True(WaitFor(() => Directory.GetDirectories(dir).Length == 2));
            Assert.Equal(new[] { "d2", "d3" }, Directory.GetDirectories(dir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.True(WaitFor(() => Directory.GetDirectories(folder2).Length == 1));
            Assert.Equal("old", File.ReadAllText(Path.Combine(destination, "old", "f.txt")));
            // The size option must bring the tree down to two of the four files.
            Assert.True(WaitFor(() => Directory.GetFiles(sized, "*", SearchOption.AllDirectories).Length == 2));
            // Close stops the shared singleton so it does not keep working on the temp folders
            // after the test.
            AutoDeleteHelper.Instance.Close();
        }

        private class TestDeleteSet : IAutoDeleteSet
        {
            public List<AutoDeleteSetOption> DeleteOptions { get; set; }
        }

        [Fact]
        public void AuthorityInfoRoundTripsWithoutGrowing()
        {
            var set = new AuthoritySet { LoginType = "Operator", Password = AuthorityHelper.EncryptData("pwd"), AuthorizedItems = { "OpPwd" } };
            // AuthorityInfo is static, so the set is removed again at the end to leave it as
            // found.
            AuthorityHelper.AuthorityInfo.AuthoritySets.Add(set);
            Assert.True(AuthorityHelper.SaveSettingInfo(out _));
            var json = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Authority.json"));
            var back = Newtonsoft.Json.JsonConvert.DeserializeObject<AuthorityInfo>(json);
            var loaded = back.AuthoritySets.Single(s => s.ID == set.ID);
            // EncryptData must be deterministic: encrypting "pwd" again matches the stored value,
            // and another input does not.
            Assert.Equal(AuthorityHelper.EncryptData("pwd"), loaded.Password);
            Assert.NotEqual(AuthorityHelper.EncryptData("other"), loaded.Password);
            // The finger buffer list must hold exactly 10 entries after deserializing, so loading
            // must not add to those already present.
            Assert.Equal(10, loaded.FingerBufs.Count);
            Assert.True(back.IsItemAuthorizeControlled("OpPwd"));
            AuthorityHelper.AuthorityInfo.AuthoritySets.Remove(set);
        }

        [Fact]
        public void TempFileWritesAppendsAndReportsMissing()
        {
            var file = Path.Combine(NewTempDir(), "t.txt");
            Assert.False(TempFileHelper.ReadTempFile(file, out _));
            Assert.True(TempFileHelper.WriteTempFile(file, "a", out _));
            // The fourth argument true appends, so "b" follows "a".
            Assert.True(TempFileHelper.WriteTempFile(file, "b", out _, true));
            Assert.True(TempFileHelper.ReadTempFile(file, out var data));
            Assert.Equal("ab", data);
        }

        [Fact]
        public void TimeOutHelperFiresAfterItsLimit()
        {
            var helper = new TimeOutHelper(2);
            var fired = new ManualResetEventSlim();
            int count = 0;
            // a handler slower than one tick is still raised once
            helper.OnTimeout += () => { Interlocked.Increment(ref count); fired.Set(); Thread.Sleep(1500); };
            var start = DateTime.Now;
            helper.Start();
            Assert.True(fired.Wait(5000));
            // The event must not come earlier than about one second after Start.
            Assert.True((DateTime.Now - start).TotalMilliseconds >= 900);
            Thread.Sleep(2500);
            // After another 2.5 s, still only one call.
            Assert.Equal(1, count);
        }

        [Fact]
        public void HalconScriptThatFailedToLoadAnswersAtOnce()
        {
            var tool = new HDevEngineTool(Path.Combine(NewTempDir(), "missing.hdvp"));
            // Running on a task lets a hang fail the 5 s wait instead of blocking the test run.
            var run = Task.Run(() => tool.RunProcedure(new HalconRunParam()));
            Assert.True(run.Wait(5000));
            Assert.Null(run.Result);
        }

        [Fact]
        public void WebApiClientPostsAndGets()
        {
            var listener = new HttpListener();
            // A random port in 20000..39999 makes a clash with another listener less likely.
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(() =>
            {
                // The listener answers exactly two requests, each with "<method>:<body>", so a GET
                // without body comes back as "GET:".
                for (int i = 0; i < 2; i++)
                {
                    var ctx = listener.GetContext();
                    var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    var reply = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + ":" + body);
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
            });
            var api = new WebApiHelper(5000);
            Assert.Equal("POST:{\"a\":1}", api.dooPost($"http://127.0.0.1:{port}/x", "{\"a\":1}"));
            Assert.Equal("GET:", api.dooGet($"http://127.0.0.1:{port}/y"));
            listener.Stop();
        }

        [Fact]
        public void VerdictFollowsSpecsAndDefects()
        {
            // With these tolerances the accepted range is 9.9 to 10.2.
            var spec = new Spec { StandardValue = 10, Tolrenance_Negative = 0.1, Tolrenance_Positive = 0.2 };
            spec.ActualValue = 10.2;
            // 10.2 sits on the upper bound and must still pass; 9.8 is below 9.9 and fails.
            Assert.True(spec.MeasureResult);
            spec.ActualValue = 9.8;
            Assert.False(spec.MeasureResult);

            var result = new DetectResult();
            result.Specs.Add(spec);
            result.SetResult();
            // The single failing spec alone makes the whole result NG.
            Assert.Equal(ResultState.NG, result.ResultState);

            spec.ActualValue = 10;
            var net = new NetResult();
            net.DetectDetails.Add(new DefectDetail { FinalResult = ResultState.NG });
            net.DetectDetails.Add(new DefectDetail { FinalResult = ResultState.OK });
            result.AddNetResult(net);
            result.InitialOperationFlag(false);
            result.SetResult();
            // The spec now passes, but the net result has an NG detail. With the operation flag
            // false, the verdict must stay TBD; with it true, NG.
            Assert.Equal(ResultState.TBD, result.ResultState);
            result.InitialOperationFlag(true);
            result.SetResult();
            Assert.Equal(ResultState.NG, result.ResultState);
            // An abandoned net result must no longer count, leaving only the passing spec, so the
            // verdict is OK.
            net.IsAbandoned = true;
            result.SetResult();
            Assert.Equal(ResultState.OK, result.ResultState);
        }

        [Fact]
        public void LicenceCheckRefusesWithoutDongle()
        {
            // Dog.Login always returns DogNotFound, so the check must fail and IsAuthorityOK must
            // stay false.
            Assert.False(AuthorityCheck.AuthorityCheckOperation());
            Assert.False(AuthorityCheck.IsAuthorityOK);
        }
    }
}
