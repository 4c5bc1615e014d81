using System;
using System.IO;
using BoardRoles;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoardRoles.Tests
{
    // The plug-in is loaded once, as BepInEx would; each test gets a fresh session, config folder
    // and saved state, and reads what the host's part and the plug-in print.
    public abstract class PluginTest : IDisposable
    {
        protected static readonly string LoadLog;
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "boardroles-" + Guid.NewGuid().ToString("N"));
        protected readonly Host Host = new Host();
        readonly StringWriter _out = new StringWriter();
        readonly TextWriter _was = Console.Out;

        static PluginTest()
        {
            var log = new StringWriter();
            TextWriter was = Console.Out;
            Console.SetOut(log);
            Host.LoadPlugin(Path.Combine(Path.GetTempPath(), "boardroles-cfg-" + Guid.NewGuid().ToString("N")));
            Console.SetOut(was);
            LoadLog = log.ToString();
        }

        protected PluginTest()
        {
            Directory.CreateDirectory(Dir);
            Plugin.Inst.State = new RolesState(Path.Combine(Dir, "BoardRoles_saved.json"));
            Console.SetOut(_out);
        }

        protected static Plugin P => Plugin.Inst;

        // Runs each command as typed into the example and returns what was printed since the last Run.
        protected string Run(params string[] lines)
        {
            foreach (string l in lines) Host.Do(l);
            string printed = _out.ToString();
            _out.GetStringBuilder().Clear();
            return printed;
        }

        public void Dispose()
        {
            Host.Do("leave");
            P.Window.Open = false;
            P.TintUnclaimed.Value = true;
            Console.SetOut(_was);
        }
    }
}
