// The host's part, on the stand-ins of stubs/: loads Board Roles as BepInEx does, then plays the
// game and the other computers from typed commands, one a line, and runs a frame after each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Host.LoadPlugin(Path.Combine("BepInEx", "config"));
        var host = new Host();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            host.Do(line);
        }
    }
}

public class Host
{
    public readonly List<OrderStickersDesk> Boards = new List<OrderStickersDesk>();
    readonly List<GameObject> _tavern = new List<GameObject>();

    // What BepInEx does: the config folder, then the [BepInPlugin] class added to a new GameObject.
    public static void LoadPlugin(string configPath)
    {
        Directory.CreateDirectory(configPath);
        Paths.ConfigPath = configPath;
        Camera.main = new GameObject("Main Camera").AddComponent<Camera>();
        Type plugin = Assembly.Load("BoardRoles").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        new GameObject("BepInEx_Manager").AddComponent(plugin);
    }

    public void Do(string line)
    {
        string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (a.Length == 0 ? "" : a[0])
            {
                case "host": case "join": Start(a[0] == "host", a[1], a.Skip(2).ToArray()); break;
                case "leave": Leave(); break;
                case "menu": RecipeManager.Instance.menuRecipes = a.Skip(1).Select(t => (int)Enum.Parse<RecipeData.Type>(t, true)).ToList(); break;
                case "board": Board(float.Parse(a[1]), float.Parse(a[2]), float.Parse(a[3])); break;
                case "unboard": Unboard(Boards[int.Parse(a[1]) - 1]); break;
                case "order": Order(Enum.Parse<RecipeData.Type>(a[1], true)); break;
                case "look": Look(a[1]); break;
                case "key": Input.Press(Enum.Parse<KeyCode>(a[1], true)); break;
                case "player": PlayerInventory.Instance.SetState(Enum.Parse<PlayerInventory.State>(a[1], true)); break;
                case "click": Click(line.Substring(line.IndexOf("click") + 5).Trim()); break;
                case "recv": Recv(ulong.Parse(a[1]), a[2], string.Join(" ", a.Skip(3))); break;
                case "wait": for (int i = 0; i < Math.Round(float.Parse(a[1]) * 10f) - 1; i++) Frame.Run(0.1f); break;
                case "show": Show(); break;
                case "": break;
                default: Console.WriteLine("unknown command: " + a[0]); break;
            }
        }
        catch (Exception e) { Console.WriteLine("cannot do that: " + e.Message); }
        Frame.Run(0.1f);
    }

    T Make<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        _tavern.Add(go);
        return go.AddComponent<T>();
    }

    // The first name is the host (client 0); this computer is client 0 as host, 1 as a client.
    void Start(bool asHost, string tavern, string[] names)
    {
        Leave();
        NetworkManager nm = Make<NetworkManager>();
        nm.IsServer = asHost;
        nm.IsListening = true;
        nm.LocalClientId = asHost ? 0ul : 1ul;
        nm.ConnectedClientsIds = names.Select((n, i) => (ulong)i).ToList();
        NetworkManager.Singleton = nm;
        Make<GameStatus>().tavernName = tavern;
        Make<Game>();
        PlayerManager pm = Make<PlayerManager>();
        for (int i = 0; i < names.Length; i++) pm.players[(ulong)i] = names[i];
        Make<PlayerInventory>().SetState(PlayerInventory.State.Inventory);
        Make<RecipeManager>();
        Make<OrdersManager>();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void Leave()
    {
        foreach (OrderStickersDesk d in Boards) if (d != null) Unboard(d);
        foreach (GameObject go in _tavern) UnityEngine.Object.Destroy(go);
        _tavern.Clear();
    }

    void Board(float x, float y, float z)
    {
        OrderStickersDesk d = new GameObject("OrderBoard").AddComponent<OrderStickersDesk>();
        d.transform.position = new Vector3(x, y, z);
        d.OnNetworkSpawn();
        Boards.Add(d);
        Console.WriteLine("board " + Boards.Count + " at " + d.transform.position);
    }

    void Unboard(OrderStickersDesk d)
    {
        d.OnNetworkDespawn();
        UnityEngine.Object.Destroy(d.gameObject);
    }

    void Order(RecipeData.Type type)
    {
        ushort item = (ushort)(100 + (int)type);
        OrdersManager.Instance.clientOrders.Add(new V3Ushort(0, item, 0));
        foreach (OrderStickersDesk d in Boards) if (d != null) d.OnOrderAdded(item, false);
    }

    void Look(string board)
    {
        Transform cam = Camera.main.transform;
        if (board == "none") { cam.forward = new Vector3(0f, 0f, -1f); return; }
        cam.position = Boards[int.Parse(board) - 1].transform.position - new Vector3(0f, 0f, 2f);
        cam.forward = new Vector3(0f, 0f, 1f);
    }

    void Click(string text)
    {
        bool there = GUILayout.Drawn.Any(l => (l.StartsWith("  button: ") || l.StartsWith("  toggle"))
            && l.Substring(l.IndexOf(": ") + 2).StartsWith(text));
        if (there)
        {
            GUILayout.Click(text);
            Frame.Run(0.1f);   // the click; the frame after the command then draws its result
        }
        else Console.WriteLine("nothing to click: " + text);
    }

    void Recv(ulong sender, string message, string text)
    {
        int size = FastBufferWriter.GetWriteSize(text);
        using (var w = new FastBufferWriter(size, Allocator.Temp, size))
        {
            w.WriteValueSafe(text);
            NetworkManager.Singleton.CustomMessagingManager.Receive(message, sender, w.ToArray());
        }
    }

    void Show()
    {
        for (int i = 0; i < Boards.Count; i++)
        {
            OrderStickersDesk d = Boards[i];
            if (d == null) continue;
            var plate = d.transform.Find("BoardRolesNameplate")?.GetComponent<TMPro.TextMeshProUGUI>();
            string stickers = string.Join(", ", d.Stickers.Select(s => s.Text + (s.Color.g < 1f ? " [tinted]" : "")));
            Console.WriteLine("board " + (i + 1) + " at " + d.transform.position + ": " + (stickers.Length > 0 ? stickers : "no orders"));
            Console.WriteLine("  plate: " + (plate != null ? plate.text.Replace("\n", " / ") : "none"));
        }
        foreach (string l in GUILayout.Drawn) Console.WriteLine(l);
        Console.WriteLine("cursor: " + Cursor.lockState + (Cursor.visible ? ", shown" : ", hidden")
            + "; player: " + (PlayerInventory.Instance != null ? PlayerInventory.Instance.state.ToString() : "none"));
        if (NetworkManager.Singleton == null) return;
        foreach (SentMessage m in NetworkManager.Singleton.CustomMessagingManager.Sent)
            Console.WriteLine("sent " + m.Name + " to " + string.Join(",", m.To) + ": " + Read(m.Payload));
        NetworkManager.Singleton.CustomMessagingManager.Sent.Clear();
    }

    static string Read(byte[] payload)
    {
        new FastBufferReader(payload).ReadValueSafe(out string s);
        return s;
    }
}
