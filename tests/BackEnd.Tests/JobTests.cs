/*
 * Tests the Bing image client and the scheduled agent against the WebServices program, which runs
 * in this process and serves a temporary folder of JPEGs. Each test fills that folder and points
 * WebRequest.DefaultWebProxy at either the live service or a dead address. It then checks what the
 * client loads, or what the agent leaves on the tile and in isolated storage.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BingExplorer.Services;
using BingExplorer.Task;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using SkiaSharp;
using Xunit;

namespace BackEnd.Tests
{
    // One class, run one test at a time: they share the proxy, the tile and the services.
    public class JobTests
    {
        /// <summary>
        /// Nothing here listens on 8182, so requests sent through that proxy fail. The error-path
        /// tests rely on this.
        /// </summary>
        const string Services = "http://127.0.0.1:8181", Nothing = "http://127.0.0.1:8182";
        static readonly string Folder = Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// Runs once, before the first test. The entry point blocks in app.Run, so it is started on
        /// Task.Run. The constructor then tries a TCP connect up to 100 times, 100 ms apart (about
        /// 10 s). If the service never answers, the loop simply ends and the tests fail later.
        /// </summary>
        static JobTests()
        {
            // Invoke takes the entry point's own parameters, and here that is a single string[]:
            // args[0] is the folder and args[1] the address.
            object[] arguments = { new[] { Folder, Services } };
            Task.Run(() => Assembly.Load("WebServices").EntryPoint.Invoke(null, arguments));
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", 8181).Dispose(); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Empties the folder, then writes a blank 380x200 JPEG for each name. Called with no
        /// names, it leaves the folder empty.
        /// </summary>
        static void Images(params string[] names)
        {
            foreach (string file in Directory.GetFiles(Folder)) File.Delete(file);
            foreach (string name in names)
                File.WriteAllBytes(Path.Combine(Folder, name), new SKBitmap(380, 200).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
        }

        /// <summary>
        /// Blocks until LoadCompleted fires. If the client never raises that event, this waits
        /// forever.
        /// </summary>
        static LoadCompletedEventArgs Load(string proxy)
        {
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            var loaded = new TaskCompletionSource<LoadCompletedEventArgs>();
            BingImagesClient client = new BingImagesClient();
            client.LoadCompleted += (sender, e) => loaded.SetResult(e);
            client.LoadAsync();
            return loaded.Task.Result;
        }

        static bool RunAgent(string proxy)
        {
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            IsolatedStorageFile.GetUserStoreForApplication().CreateDirectory("Shared/ShellContent");
            return new ScheduledAgent().Run(new ScheduledTask { Name = "refresh" }, TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void ThumbnailEscapesTheLink()
        {
            BingImage image = new BingImage { Link = "http://host/a b?x=1&y" };
            // Shows the escaping that is expected: a space becomes %20, ? becomes %3F, = becomes
            // %3D and & becomes %26.
            Assert.Equal("http://webservices.aspitalia.com/services/thumb.svc?url=http%3A%2F%2Fhost%2Fa%20b%3Fx%3D1%26y&w=190", image.Thumbnail);
        }

        [Fact]
        public void LoadsTheImagesOrTheError()
        {
            // The service splits names at " - ". "Sunset - Jane Doe" gives title Sunset and author
            // Jane Doe, while "Lake" gives an empty author. Results are sorted because
            // Directory.GetFiles has no set order.
            Images("Sunset - Jane Doe.jpg", "Lake.jpg");
            BingImage[] images = Load(Services).Images.OrderBy(i => i.Title).ToArray();
            Assert.Equal(new[] { "Lake", "Sunset" }, images.Select(i => i.Title));
            Assert.Equal(new[] { "", "Jane Doe" }, images.Select(i => i.Author));
            Assert.Equal(Services + "/images/Sunset%20-%20Jane%20Doe.jpg", images[1].Link);
            Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(Folder, "Sunset - Jane Doe.jpg")), images[1].Date);

            LoadCompletedEventArgs failed = Load(Nothing);
            // On failure, Error holds the WebException, and reading Images throws instead of
            // returning a list.
            Assert.IsType<WebException>(failed.Error);
            Assert.Throws<TargetInvocationException>(() => failed.Images);
        }

        [Fact]
        public void AgentRefreshesTheTile()
        {
            Images("Sunset - Jane Doe.jpg", "Lake.jpg");
            Assert.True(RunAgent(Services));
            // The source is 380 wide and the agent asks for w=190, so the service returns a
            // 190x100 thumbnail (200*190/380 = 100).
            Assert.Equal(new Uri("isostore:/Shared/ShellContent/task.jpg"), ((StandardTileData)ShellTile.ActiveTiles.First().Data).BackgroundImage);
            using (Stream stored = IsolatedStorageFile.GetUserStoreForApplication().OpenFile("Shared/ShellContent/task.jpg", FileMode.Open))
                Assert.Equal(190, SKBitmap.Decode(stored).Width);
            Assert.Equal("refresh", ScheduledActionService.LaunchName);
        }

        [Fact]
        public void AgentCompletesWithoutTheListOrTheThumbnail()
        {
            // The tile is shared, so this may still hold data from an earlier test, or null.
            ShellTileData before = ShellTile.ActiveTiles.First().Data;
            // The image list cannot be fetched here, yet the agent must still report completion.
            Assert.True(RunAgent(Nothing));
            Images();
            // Now the list holds one item, but its thumbnail cannot be decoded. Neither run may
            // change the tile, so Data must still be the same object.
            File.WriteAllText(Path.Combine(Folder, "Broken.jpg"), "not an image");
            Assert.True(RunAgent(Services));
            Assert.Same(before, ShellTile.ActiveTiles.First().Data);
        }

        [Fact]
        public void AgentHooksUnhandledExceptions()
        {
            // Constructing the agent alone attaches a handler. Application.Current is static, so a
            // handler added by any earlier agent also counts.
            new ScheduledAgent();
            Assert.True(Application.Current.RaiseUnhandledException());
        }
    }
}
