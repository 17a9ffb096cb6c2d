using UnityEngine;
using Xunit;

// The stand-in's scene is one for the whole process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    [Fact]
    public void SeatsAreAssignedInOrderAndFreed()
    {
        Engine.Clear();
        var seats = new GameObject("SeatAllocator").AddComponent<SeatAllocator>();
        seats.chairs = new[] { new GameObject("Chair 1"), new GameObject("Chair 2") };
        seats.chairs[1].transform.position = new Vector3(2, 0, 3);
        Engine.Frame(0.02f);

        Assert.Equal(0, seats.AssignSeat());
        Assert.Equal(new Vector3(2, 0, 3), seats.AssignSeatPosition());
        Assert.Equal(-1, seats.AssignSeat());
        seats.UnAssignSeat(-1);
        seats.UnAssignSeat(0);
        Assert.Equal(0, seats.AssignSeat());
    }
}
