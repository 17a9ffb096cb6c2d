/*
 * Keeps a singleton list of seats built in Start from chairs, so seat indices match chair indices,
 * which Guest uses to find chair positions. AssignSeat marks and returns the first free index, or
 * -1 when all are taken, and UnAssignSeat ignores negative indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Seat 
{
    public GameObject seatObject;
    public bool istaken;

}

public class SeatAllocator : MonoBehaviour
{
    public static SeatAllocator instance;

    public GameObject[] chairs;
    [SerializeField] private List<Seat> seats;
    public GameObject[] exitPositions;
    public Guest targetGuest;
    
    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
        {
            instance = this;
        } else if (instance != this)
        {
            Destroy(gameObject);
        }
        
        
        for (int i = 0; i < chairs.Length; i++) {
            seats.Add(new Seat());
            seats[i].seatObject = chairs[i];
            seats[i].istaken = false;
        }
    }

    public int AssignSeat() 
    {
        int freeSeat = -1;

        for (int i = 0; i < seats.Count; i++) {
            if (!seats[i].istaken) {
                seats[i].istaken = true;
                freeSeat = i;
                // Setting i to the count ends the loop after the first free seat.
                i = seats.Count;
            }
        }
        return freeSeat;
    }

    public void UnAssignSeat(int seat)
    {
        if (seat < 0)
            return;
        seats[seat].istaken = false;
    }

    /// <summary>
    /// Marks the first free seat and returns its position; when all are taken it returns seat 0's
    /// position.
    /// </summary>
    public Vector3 AssignSeatPosition() {
        
        int freeSeat = 0;

        for (int i = 0; i < seats.Count; i++) {
            if (!seats[i].istaken) {
                seats[i].istaken = true;
                freeSeat = i;
                i = seats.Count;
            }
        }
        return seats[freeSeat].seatObject.transform.position;
    }
}
