/*
 * Drives one guest: it walks by NavMeshAgent and runs a single timer that first limits its wait
 * for a greeting and later limits its stay in a seat. Touching the player opens the greeting
 * through GameState and makes this guest SeatAllocator's targetGuest. GameState then calls
 * GreetedCorrectly or GreetedIncorrectly, which sends the guest to a chair or an exit. On
 * destruction it reports an ungreeted leave to GameState and ends the greeting if its portrait is
 * still shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.AI;

public class Guest : MonoBehaviour
{
    public Sprite Body;
    public Sprite Suit;
    public Sprite Eyes;
    public Sprite Hair;

    [HideInInspector]
    public List<FeatureInfo> modsInfo = new List<FeatureInfo>();
    public List<Sprite> modsSprites = new List<Sprite>();
    [HideInInspector]
    public bool seen = false;
    [HideInInspector]
    public bool greeted = false;

    private bool waitingToBeGreeted = true;
    private bool greeting = false;
    /// <summary>
    /// Both timers are replaced in Start by GameState.greetTime and leaveTime.
    /// </summary>
    [HideInInspector]
    public float greetTimer = 3f;
    [HideInInspector]
    public float leaveTimer = 5f;

    Vector2 smoothDeltaPosition = Vector2.zero;
    Vector2 velocity = Vector2.zero;

    public Animator anim;

    private NavMeshAgent agent;

    private float timer = 0f;
    private GameState state;

    private bool timerOn;
    private int seatIndex = -1;
    private bool walking = false;

    public List<string> CorrectGreetings()
    {
        return modsInfo.Select(x => x.greeting).ToList();
    }

    public void Awake()
    {
        state = GameObject.Find("GameState").GetComponent<GameState>();
    }

    void Start()
    {
        greetTimer = state.greetTime;
        leaveTimer = state.leaveTime;
        agent = GetComponent<NavMeshAgent>();
        timerOn = true;
        // Starting at -2 gives two extra seconds, so a guest who is never met leaves after
        // greetTimer + 2 seconds.
        timer = -2f;
        anim.SetBool("walking", true);
        walking = true;
    }

    void Update(){

        if(timerOn){
            timer += Time.deltaTime;

            // While waitingToBeGreeted this limits the wait; after GreetedCorrectly restarts the
            // timer, the second branch frees the seat at leaveTimer.
            if (timer > greetTimer && waitingToBeGreeted){
                print("Took too long, guest leaving");
                var exitPos = SeatAllocator.instance.exitPositions[Random.Range(0, SeatAllocator.instance.exitPositions.Length)];
                Vector3 gotoPos = exitPos.transform.position;
                this.GoToPoint(gotoPos);
                timerOn = false;
                waitingToBeGreeted = false;
                timer = 0;
            }
            else if (timer > leaveTimer) {
                // seatIndex stays -1 when no seat was assigned, and UnAssignSeat returns early for
                // it.
                SeatAllocator.instance.UnAssignSeat(seatIndex);
                
                var exitPos = SeatAllocator.instance.exitPositions[Random.Range(0, SeatAllocator.instance.exitPositions.Length)];
                Vector3 gotoPos = exitPos.transform.position;
                
                this.GoToPoint(gotoPos);
                timerOn = false;
                timer = 0;
            }

        }

        // Child 0 is a countdown bar whose x scale falls from 1 to 0 over greetTimer; while the
        // timer is still negative it goes above 1, so timer -2 with greetTimer 5 gives 1.4.
        if (timerOn && timer < greetTimer && waitingToBeGreeted) {
            var child = this.transform.GetChild(0);
            child.localScale = new Vector3(Mathf.Max(0f, 1f- timer/greetTimer), child.localScale.y, child.localScale.z);
        }
        else {
            var child = this.transform.GetChild(0);
            child.localScale = new Vector3(0, child.localScale.y, child.localScale.z);
        }
            
        // Stops the walk animation once within 0.08 of the agent's stopping distance.
        if (walking && this.agent.remainingDistance <= this.agent.stoppingDistance + 0.08){
            anim.SetBool("walking", false);
        }

        // Keeps the shared portrait over this guest on screen while it is the current character.
        if (state.currentCharacter == this)
        {
            state.Portrait.transform.position = Camera.main.WorldToScreenPoint(this.transform.position);
        }
    }

    void NavigationAnimation() {
        Vector3 worldDeltaPosition = agent.nextPosition - transform.position;
        float dx = Vector3.Dot(transform.right, worldDeltaPosition);
        float dy = Vector3.Dot(transform.forward, worldDeltaPosition);
        Vector2 deltaPosition = new Vector2(dx, dy);
        
        float smooth = Mathf.Min(1.0f, Time.deltaTime/0.15f);
        smoothDeltaPosition = Vector2.Lerp(smoothDeltaPosition, deltaPosition, smooth);

        if (Time.deltaTime > 1e-5f) velocity = smoothDeltaPosition / Time.deltaTime;


        bool shouldMove = velocity.magnitude > 0.5f && agent.remainingDistance > agent.radius;

        anim.SetBool("walking", shouldMove);
    }

    public void SetAgentDestination(Vector3 destination) {
        agent.SetDestination(destination);
        walking = true;

        
    }

    /// <summary>
    /// A Player contact resets the timer to 0, restarting the greet countdown, and opens this
    /// guest's menu; a Death contact destroys only a guest that has stopped waiting.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        print("Collided");
        if(waitingToBeGreeted && other.tag == "Player") {
            timer = 0;
            timerOn = true;
            state.BeginNewGreeting(this);
            SeatAllocator.instance.targetGuest = this;
        } else if (!waitingToBeGreeted && other.tag == "Death"){
            Death();
        }
    }

    public void GreetedCorrectly()
    {
        // AssignSeat returns -1 when every seat is taken; the guest then leaves by an exit.
        seatIndex = SeatAllocator.instance.AssignSeat();
        var gotoPos = seatIndex < 0
            ? SeatAllocator.instance.exitPositions[Random.Range(0, SeatAllocator.instance.exitPositions.Length)].transform.position
            : SeatAllocator.instance.chairs[seatIndex].transform.position;
                
        this.GoToPoint(gotoPos);
        // The restarted timer now counts toward leaveTimer in Update.
        timerOn = true;
        timer = 0;
        waitingToBeGreeted = false;
    }

    public void GreetedIncorrectly()
    {
        print("Wrong Greeting guest is leaving");
        var exitPos = SeatAllocator.instance.exitPositions[Random.Range(0, SeatAllocator.instance.exitPositions.Length)];
        Vector3 gotoPos = exitPos.transform.position;
                
        this.GoToPoint(gotoPos);
        // With the timer stopped, Update never reaches the seat-release branch for this guest.
        timerOn = false;
        waitingToBeGreeted = false;
        timer = 0;
    }

    public void OnDestroy()
    {
        // greeted is set by GameState.GreetingSelected, so a guest destroyed without it counts as
        // a strike.
        if (!greeted)
        {
            state.GuestLeftWithoutGreet();
        }
        if (state.currentCharacter == this)
            state.EndGreeting();
    }

    public void GoToPoint(Vector3 position) {
        this.agent.SetDestination(position);
        anim.SetBool("walking", true);
        walking = true;
    }

    public void Death()
    {
        print(this.gameObject.name + " Just died");
        Destroy(this.gameObject);
    }
}
