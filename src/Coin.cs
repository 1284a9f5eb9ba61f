/*
 * Holds a coin's value and the texture chosen from it, and reports its own despawn through a
 * callback. Init must run before OnDespawn, because the callback it stores is called unchecked.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;


public class Coin : MonoBehaviour
{
    public MeshRenderer coinRenderer;
    public Texture[] textures;
    public ObscuredInt Coins { get; private set; }
    private System.Action<GameObject> onDespawn;

    void Start() { }

    public void Init(int value, System.Action<GameObject> onDespawn)
    {
        Coins = value;
        this.onDespawn = onDespawn;
        // Any value above 1 uses the second texture. A value of 1, 0 or below uses the first.
        coinRenderer.material.mainTexture = value > 1 ? textures[1] : textures[0];
    }

    void OnDespawn()
    {
        onDespawn(this.gameObject);
    }

}
