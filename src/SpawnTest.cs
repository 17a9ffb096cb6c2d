using UnityEngine;

public class SpawnTest : MonoBehaviour
{
    // The guests stand under this.
    public Transform spawnParent;
}
