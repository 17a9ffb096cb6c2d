/*
 * Spawns a copy of the guest prefab at the spawn location under SpawnTest's parent, sends it
 * walking to the waiting point and repeats every spawnInterval seconds, starting at Start.
 */
using UnityEngine;
using UnityEngine.AI;

public class CharacterSpawner : MonoBehaviour
{
    public GameObject guestPrefab;
    public float spawnInterval = 8f;
    // Where arriving guests wait to be greeted.
    public GameObject waitingPoint;

    private GameState state;
    private SpawnTest spawnTester;

    private void Awake()
    {
        state = FindObjectOfType<GameState>();
        spawnTester = FindObjectOfType<SpawnTest>();
    }

    void Start()
    {
        SpawnAndReset();
    }

    public void SpawnAndReset()
    {
        var guest = Instantiate(guestPrefab, state.characterSpawnLocation.transform.position, Quaternion.identity, spawnTester.spawnParent);
        guest.GetComponent<NavMeshAgent>().SetDestination(waitingPoint.transform.position);
        // The call is scheduled by name, so renaming the method stops the repeats.
        Invoke("SpawnAndReset", spawnInterval);
    }
}
