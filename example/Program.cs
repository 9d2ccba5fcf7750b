// The phone's part of starting the background agent, done once through the phone stand-in.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using BingExplorer.Task;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

// The agent saves its thumbnail under Shared/ShellContent in isolated storage, so that folder has
// to exist before it runs.
IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
store.CreateDirectory("Shared/ShellContent");
string stored = "Shared/ShellContent/task.jpg";
// Prints true only if the agent calls NotifyComplete within 60 seconds of being invoked.
Console.WriteLine("completed: " + new ScheduledAgent().Run(new ScheduledTask { Name = "refresh" }, TimeSpan.FromSeconds(60)));
Console.WriteLine("tile: " + (ShellTile.ActiveTiles.First().Data as StandardTileData)?.BackgroundImage);
// Prints 0 when the agent saved no thumbnail.
Console.WriteLine("task.jpg: " + (store.FileExists(stored) ? store.OpenFile(stored, FileMode.Open).Length : 0) + " bytes");
// Shows the name and time of the agent's last LaunchForTest call. Both keep their defaults if the
// agent never made that call.
Console.WriteLine("launch: " + ScheduledActionService.LaunchName + " at " + ScheduledActionService.LaunchTime);
