// Stand-in for the game's own classes that Board Roles reaches: order boards and their stickers,
// orders, recipes, the tavern, its players and the local player's state. Each manager is the
// game's singleton, set in its Awake; once destroyed it compares equal to null. Methods that
// Harmony patches are NoInlining, so a direct call can't skip the patch.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public struct V3Ushort
{
    public ushort x, y, z;
    public V3Ushort(ushort x, ushort y, ushort z) { this.x = x; this.y = y; this.z = z; }
}

public class RecipeData
{
    public enum Type { Fry, Soup, Pie, Drink, Candy, Salad }

    public Type type;
}

public class RecipeManager : MonoBehaviour
{
    public static RecipeManager Instance;

    // In this stand-in a recipe's id is its type's number, and the item id of its dish is 100 more.
    public List<int> menuRecipes = new List<int>();

    void Awake() { Instance = this; }

    public RecipeData GetRecipeDataById(int id)
        => Enum.IsDefined(typeof(RecipeData.Type), id) ? new RecipeData { type = (RecipeData.Type)id } : null;

    public bool GetRecipeDataByProductItemDataId(ushort itemId, out RecipeData data)
    {
        data = GetRecipeDataById(itemId - 100);
        return data != null;
    }
}

public class OrdersManager : MonoBehaviour
{
    public static OrdersManager Instance;
    public NetworkList<V3Ushort> clientOrders = new NetworkList<V3Ushort>();   // y item id, z received

    void Awake() { Instance = this; }
}

public class GameStatus : MonoBehaviour
{
    public static GameStatus Instance;
    public string tavernName;

    void Awake() { Instance = this; }
}

public class Game : MonoBehaviour
{
    public static Game Instance;

    void Awake() { Instance = this; }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager Instance;
    public Dictionary<ulong, string> players = new Dictionary<ulong, string>();   // client id -> name

    void Awake() { Instance = this; }

    public string GetPlayerName(ulong clientId) => players[clientId];
}

public class PlayerInventory : MonoBehaviour
{
    public enum State { Inventory, StoppedMovement, Cooking, Talking }

    public static PlayerInventory Instance;
    public State state;

    void Awake() { Instance = this; }

    public void SetState(State s) { state = s; }
}

public class OrderSticker : MonoBehaviour
{
    static readonly TMP_FontAsset Font = new TMP_FontAsset();

    private Image bgImage;
    private TextMeshProUGUI stickerText;

    void Awake()
    {
        bgImage = gameObject.AddComponent<Image>();
        stickerText = gameObject.AddComponent<TextMeshProUGUI>();
        stickerText.font = Font;
    }

    public string Text { get { return stickerText.text; } set { stickerText.text = value; } }
    public Color Color => bgImage.color;
}

// The board: its stickers sit on a panel under the board's own transform.
public class OrderStickersDesk : NetworkBehaviour
{
    private List<OrderSticker> orderStickers = new List<OrderSticker>();
    private RectTransform stickersPanel;
    private OrderSticker orderStickerPrefab;

    void Awake()
    {
        stickersPanel = (RectTransform)new GameObject("StickersPanel", typeof(RectTransform)).transform;
        stickersPanel.SetParent(transform, false);
        stickersPanel.sizeDelta = new Vector2(1.2f, 0.8f);
        orderStickerPrefab = new GameObject("OrderStickerPrefab", typeof(RectTransform)).AddComponent<OrderSticker>();
    }

    public IReadOnlyList<OrderSticker> Stickers => orderStickers;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnNetworkSpawn() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void OnNetworkDespawn() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnOrderAdded(ushort itemId, bool isReceived)
    {
        OrderSticker s = new GameObject("OrderSticker", typeof(RectTransform)).AddComponent<OrderSticker>();
        s.transform.SetParent(stickersPanel, false);
        s.Text = RecipeManager.Instance.GetRecipeDataByProductItemDataId(itemId, out RecipeData data) ? data.type.ToString() : "Item " + itemId;
        orderStickers.Add(s);
    }
}
