// Stand-in for the game's own types that the plug-ins use, in the global namespace as the game has
// them: only the called members, doing the plain work that the plug-ins rest on. Methods that the
// plug-ins patch are kept from inlining so that Harmony can patch them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class SpawnSystemList
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public GameObject m_prefab;
        public int m_maxSpawned = 1;
        public float m_spawnChance = 100f;
    }

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class ZDO
{
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public void Set(string name, object value) => m_values[name] = value;
    public bool GetBool(string name, bool defaultValue = false) => Get(name, defaultValue);
    public int GetInt(string name, int defaultValue = 0) => Get(name, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name, defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name, defaultValue);
    /// <summary>
    /// The value is unboxed with a plain cast, so a value stored as another type throws here; for
    /// example, an int set under "fuel" and then read with GetFloat fails, whereas the game keeps
    /// each type in its own table.
    /// </summary>
    private T Get<T>(string name, T defaultValue) => m_values.TryGetValue(name, out object v) ? (T)v : defaultValue;
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    private readonly Dictionary<string, Delegate> m_rpcs = new Dictionary<string, Delegate>();

    private void Awake() => m_zdo = new ZDO();
    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    /// <summary>
    /// This does nothing in this stub, while the game makes the local peer the owner of the ZDO.
    /// </summary>
    public void ClaimOwnership() { }
    public void Register(string name, Delegate handler) => m_rpcs[name] = handler;

    /// <summary>Calls the handler with the arguments it takes; extra ones are ignored.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        // The handler runs at once on this object and gets no sender, while in the game the call
        // goes through the network to the owner and handlers take the sender's id as their first
        // argument.
        if (m_rpcs.TryGetValue(method, out Delegate handler)) handler.DynamicInvoke(parameters.Take(handler.Method.GetParameters().Length).ToArray());
    }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
        }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
    }

    public ItemData m_itemData = new ItemData();
}

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
    }

    public ItemDrop m_fuelItem;
    public int m_maxFuel = 20;
    public int m_maxOre = 10;
    public int m_fuelPerProduct = 2;
    public float m_secPerProduct = 30f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    private ZNetView m_nview;
    private readonly List<string> m_queue = new List<string>();
    private float m_timer;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register("RPC_AddOre", new Action<string>(RPC_AddOre));
        m_nview.Register("RPC_AddFuel", new Action(RPC_AddFuel));
    }

    private void RPC_AddOre(string name)
    {
        m_queue.Add(name);
        m_nview.GetZDO().Set("queued", m_queue.Count);
    }

    private void RPC_AddFuel() => m_nview.GetZDO().Set("fuel", m_nview.GetZDO().GetFloat("fuel") + 1f);

    private void Update()
    {
        float fuel = m_nview.GetZDO().GetFloat("fuel");
        if (m_queue.Count == 0 || (m_fuelItem != null && fuel < m_fuelPerProduct)) return;
        m_timer += Time.deltaTime;
        if (m_timer < m_secPerProduct) return;
        m_timer = 0f;
        string ore = m_queue[0];
        m_queue.RemoveAt(0);
        m_nview.GetZDO().Set("queued", m_queue.Count);
        if (m_fuelItem != null) m_nview.GetZDO().Set("fuel", fuel - m_fuelPerProduct);
        Spawn(ore, 1);
    }

    /// <summary>Drops the output of the ore's conversion beside the smelter.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Spawn(string ore, int stack)
    {
        ItemConversion conversion = m_conversion.FirstOrDefault(c => c.m_from.name == ore);
        if (conversion == null) return;
        ItemDrop drop = new GameObject(conversion.m_to.name).AddComponent<ItemDrop>();
        drop.m_itemData = conversion.m_to.m_itemData.Clone();
        drop.m_itemData.m_stack = stack;
        drop.transform.position = new Vector3(transform.position.x, transform.position.y + 1f, transform.position.z + 1f);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddOre() => $"{name}: {m_queue.Count}/{m_maxOre} ore";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string OnHoverAddFuel() => $"{name}: {m_nview.GetZDO().GetFloat("fuel")}/{m_maxFuel} fuel";
}

public class Fireplace : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public float m_maxFuel = 10f;

    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_nview.Register("RPC_AddFuel", new Action(() => m_nview.GetZDO().Set("fuel", Math.Min(m_nview.GetZDO().GetFloat("fuel") + 1f, m_maxFuel))));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => $"{name}: {m_nview.GetZDO().GetFloat("fuel")}/{m_maxFuel} fuel";
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width;
    private readonly int m_height;

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    /// <summary>Room left on stacks of the same item plus empty slots.</summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        int max = item.m_shared.m_maxStackSize;
        int room = (m_width * m_height - m_inventory.Count) * max;
        room += m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name).Sum(i => max - i.m_stack);
        return room >= (stack <= 0 ? item.m_stack : stack);
    }

    /// <summary>Fills stacks of the same item first, then empty slots; adds nothing when it can't take it all.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        int left = item.m_stack;
        foreach (ItemDrop.ItemData i in m_inventory.Where(i => i.m_shared.m_name == item.m_shared.m_name))
        {
            int moved = Math.Min(left, item.m_shared.m_maxStackSize - i.m_stack);
            i.m_stack += moved;
            left -= moved;
        }
        for (; left > 0; left -= item.m_shared.m_maxStackSize)
        {
            ItemDrop.ItemData slot = item.Clone();
            slot.m_stack = Math.Min(left, item.m_shared.m_maxStackSize);
            m_inventory.Add(slot);
        }
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Contains(item)) return false;
        if (--item.m_stack <= 0) m_inventory.Remove(item);
        return true;
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_inventory.Count);
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            // Only the prefab name and the stack count are written for each item here, while the
            // game's save also writes a version number and more fields for each item.
            pkg.Write(item.m_dropPrefab?.name ?? "");
            pkg.Write(item.m_stack);
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;

    public ZPackage() => m_writer = new BinaryWriter(m_stream);
    public void Write(int data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);
    public string GetBase64() => Convert.ToBase64String(m_stream.ToArray());
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory = new Inventory(8, 4);
    public bool m_inUse;

    public Inventory GetInventory() => m_inventory;
    public bool IsInUse() => m_inUse;
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public GameObject m_hovering;

    private void Awake() => m_localPlayer = this;
    public GameObject GetHoverObject() => m_hovering;
    /// <summary>
    /// This stub prints the message to the console with its type, while the game shows it on the
    /// player's screen.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg) => Console.WriteLine($"[{type}] {msg}");
}

public static class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public static class Minimap
{
    public static bool m_open;
    public static bool IsOpen() => m_open;
}

public static class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class ObjectDB
{
    public static ObjectDB instance = new ObjectDB();
    public List<GameObject> m_items = new List<GameObject>();
    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);
}

public class ZNetScene
{
    public static ZNetScene instance = new ZNetScene();
    public List<GameObject> m_prefabs = new List<GameObject>();
    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);
}
