/*
 * Drives a room pet as a small state machine. A think timer fires after thinkDelay, and Think
 * either wanders along a PetNavigator path or waits again; Update walks that path cell by cell
 * each frame. Game events go into a queue that is handled one at a time: eventCo holds the running
 * handler, and each handler clears it when it ends. Deactivate and Activate pause and resume the
 * pet, with a list of deactivators so that several callers can hold it paused at once. Laser
 * events steer the pet toward a cell.
 */
using I2.Loc;
using PetsM3.Event;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EventType = PetsM3.Event.EventType;

namespace PetsM3
{
	public class PetAI : MonoBehaviour
	{
		public RoomItem item;

		public PetAnimator anim;

		public float thinkDelay = 1f;

		public float moveSpeed = 5f;

		public float runSpeed = 9f;

		public bool canRun = false;

		/// <summary>
		/// Pending (type, name) events. ProcessEvents takes them from the front, and
		/// AddEventToQueue with addLast false puts one ahead of the rest.
		/// </summary>
		private LinkedList<KeyValuePair<EventType, EventName>> eventsQueue = new LinkedList<KeyValuePair<EventType, EventName>>();

		private PetFeeder petFeeder;

		private static string[] idleAnimationTriggers = new string[]
		{
			"idle2",
			"idle3"
		};

		/// <summary>
		/// Action name to weight, filled in Start. Think picks an index from Values and reads Keys
		/// at that index, so both must list the entries in the same order.
		/// </summary>
		private Dictionary<string, float> actions;

		private List<MonoBehaviour> deactivators = new List<MonoBehaviour>();

		private bool isMoving;

		private bool isRunning;

		/// <summary>
		/// Cell path filled by PetNavigator.GetNextPath; Move steps through it using navIndex.
		/// </summary>
		private List<Vector2i> navigation = new List<Vector2i>();

		/// <summary>
		/// Explicit target of the last StartMove, or null for a wander; OnLaserUsed compares new
		/// targets with it.
		/// </summary>
		private Vector2i? prevTargetCell;

		private Coroutine playingAnimationCo;

		private Coroutine playMonologueCo;

		private Coroutine thinkTimerCo;

		private PetMessage petMessage;

		/// <summary>
		/// Coroutine handling the current queued event. While it is non-null, ProcessEvents takes
		/// nothing new.
		/// </summary>
		private Coroutine eventCo;

		public bool activated = false;

		private int navIndex = 0;

		private bool IsMoving
		{
			get
			{
				return this.isMoving;
			}
			// Stopping also clears running, so that a later move does not start in the run state.
			set
			{
				this.isMoving = value;
				if (!this.isMoving)
				{
					this.IsRunning = false;
				}
				this.anim.animator.SetBool("isMoving", this.isMoving);
			}
		}

		private bool IsRunning
		{
			get
			{
				return this.isRunning;
			}
			set
			{
				// When canRun is false, isRunning stays false, so Move always uses moveSpeed.
				if (!this.canRun)
				{
					return;
				}
				this.isRunning = value;
				this.anim.animator.SetBool("isRunning", this.isRunning);
			}
		}

		public bool IsNeededToFeed()
		{
			return this.petFeeder ? this.petFeeder.IsNeededToFeed() : false;
		}

		/// <summary>
		/// Ends any monologue, drops queued Feeding messages, and then waits until eating stops or
		/// 10 seconds pass. It then releases the event queue.
		/// </summary>
		private IEnumerator Feed()
		{
			if (this.petFeeder != null)
			{
				if (this.playMonologueCo != null)
				{
					this.StopPlayingMonologue();
				}
				this.DiscardEvents(EventType.Message, EventName.Feeding);
				this.petFeeder.Eat(false);
				float time = 0f;
				while (this.petFeeder.IsEating() && time < 10f)
				{
					time += Time.deltaTime;
					yield return null;
				}
			}
			this.eventCo = null;
			yield break;
		}

		private void OnEnable()
		{
			SimpleEvents.RegisterEventReceiver("OnLaserUsed", this, new Action<object>(this.OnLaserUsed), 0.3f);
		}

		private void OnDisable()
		{
			SimpleEvents.UnregisterEventReceiver("OnLaserUsed", this);
		}

		/// <summary>
		/// Expects a world position. The pet retargets to the nearest free cell unless that cell is
		/// within one cell of the previous target; with the previous target at (4,4), a new cell at
		/// (5,3) is ignored and one at (6,4) retargets.
		/// </summary>
		private void OnLaserUsed(object obj)
		{
			if (!this.activated)
			{
				return;
			}
			if (obj is Vector3)
			{
				Vector3 position = (Vector3)obj;
				Vector2i closestFreeCellByPosition = PetNavigator.instance.GetClosestFreeCellByPosition(position);
				if (this.prevTargetCell == null || !this.IsCellNearToAnotherCell(closestFreeCellByPosition, this.prevTargetCell.Value, 1))
				{
					this.IsMoving = false;
					if (this.thinkTimerCo != null)
					{
						base.StopCoroutine(this.thinkTimerCo);
						this.thinkTimerCo = null;
					}
					this.StartMove(new Vector2i?(closestFreeCellByPosition));
				}
			}
		}

		/// <summary>
		/// Inclusive square test: both axes must lie within radius.
		/// </summary>
		private bool IsCellNearToAnotherCell(Vector2i curCel, Vector2i targetCell, int radius)
		{
			return curCel.x >= targetCell.x - radius && curCel.x <= targetCell.x + radius && curCel.y >= targetCell.y - radius && curCel.y <= targetCell.y + radius;
		}

		/// <summary>
		/// anim is fetched from this GameObject here, replacing any value set in the inspector.
		/// </summary>
		private void Start()
		{
			this.petFeeder = base.gameObject.AddComponent<PetFeeder>();
			this.petFeeder.Init(this, false);
			this.activated = true;
			this.actions = new Dictionary<string, float>
			{
				{
					"Move",
					0.2f
				},
				{
					"Idle",
					0.8f
				}
			};
			this.anim = base.GetComponent<PetAnimator>();
			this.Idle();
			base.StartCoroutine(this.IdleAnims());
		}

		private void OnDestroy()
		{
			this.StopPlayingMonologue();
		}

		/// <summary>
		/// Every 2 to 8 seconds, if the pet is standing and not eating, it fires one of the two
		/// idle triggers and then waits 3 to 5 seconds more.
		/// </summary>
		private IEnumerator IdleAnims()
		{
			for (;;)
			{
				yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 8f));
				if (!this.IsMoving && !this.petFeeder.IsEating())
				{
					this.anim.animator.SetTrigger(PetAI.idleAnimationTriggers[UnityEngine.Random.Range(0, PetAI.idleAnimationTriggers.Length)]);
					yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 5f));
				}
			}
		}

		private IEnumerator ThinkTimer()
		{
			yield return new WaitForSeconds(this.thinkDelay);
			this.Think();
			yield break;
		}

		/// <summary>
		/// Cancels any pending timer, so at most one Think is scheduled.
		/// </summary>
		private void Idle()
		{
			if (this.thinkTimerCo != null)
			{
				base.StopCoroutine(this.thinkTimerCo);
			}
			this.thinkTimerCo = base.StartCoroutine(this.ThinkTimer());
		}

		private void Think()
		{
			if (!this.activated)
			{
				this.Idle();
				return;
			}
			// Returns "Move" or "Idle". A move is a wander with no target.
			int index = BelroRel.Rnd.NextFromArray(this.actions.Values.ToArray<float>());
			string text = this.actions.Keys.ElementAt(index);
			if (text != null)
			{
				if (text != "Move")
				{
					if (text == "Idle")
					{
						this.Idle();
					}
				}
				else
				{
					this.StartMove(default(Vector2i?));
				}
			}
		}

		private void Update()
		{
			// Queued events are handled before this frame's movement step.
			this.ProcessEvents();
			if (this.IsMoving)
			{
				this.Move();
			}
		}

		/// <summary>
		/// Removes the given deactivator along with any destroyed entries. The pet resumes only
		/// when it is inactive and no deactivators remain: if A and B both deactivated it,
		/// Activate(A) leaves it paused until B also activates.
		/// </summary>
		public void Activate(MonoBehaviour deactivator = null)
		{
			if (deactivator != null)
			{
				this.deactivators.RemoveAll((MonoBehaviour t) => t == null || t == deactivator);
			}
			if (this.activated || this.deactivators.Count > 0)
			{
				return;
			}
			this.activated = true;
			this.Idle();
		}

		/// <summary>
		/// The deactivator is recorded even when the pet is already inactive, so that its matching
		/// Activate is still required.
		/// </summary>
		public void Deactivate(MonoBehaviour deactivator = null)
		{
			if (deactivator != null)
			{
				this.deactivators.Add(deactivator);
			}
			if (!this.activated)
			{
				return;
			}
			if (this.thinkTimerCo != null)
			{
				base.StopCoroutine(this.thinkTimerCo);
				this.thinkTimerCo = null;
			}
			this.activated = false;
			if (this.IsMoving)
			{
				this.IsMoving = false;
			}
			this.prevTargetCell = default(Vector2i?);
		}

		private bool inAction
		{
			get
			{
				return this.IsMoving;
			}
		}

		/// <summary>
		/// Plans from the item's current position. The pet runs on long paths or when heading to an
		/// explicit target: with density 10, a 6-cell wander runs and a 5-cell wander walks. If no
		/// path is found, it falls back to idling.
		/// </summary>
		private void StartMove(Vector2i? target = default(Vector2i?))
		{
			this.prevTargetCell = target;
			if (PetNavigator.instance.GetNextPath(this.item.transform.position, target, ref this.navigation))
			{
				this.IsMoving = true;
				if (this.navigation.Count > PetNavigator.instance.density / 2 || target != null)
				{
					this.IsRunning = true;
				}
				this.navIndex = 0;
			}
			else
			{
				if (target != null)
				{
					Debug.LogWarning("Path wasn't found!");
				}
				this.IsMoving = false;
				this.Idle();
			}
		}

		private void Move()
		{
			// On the last cell, nextIndex is clamped to the current index.
			int nextIndex = this.navIndex + 1;
			if (nextIndex >= this.navigation.Count)
			{
				nextIndex = this.navIndex;
			}
			if (PetNavigator.instance.IsCellOccupiedByAnotherPet(this.navigation[this.navIndex], this.navigation[nextIndex], this))
			{
				// A blocked wander re-plans half the time. A move with an explicit target always
				// stops.
				if (UnityEngine.Random.Range(0f, 1f) > 0.5f && this.prevTargetCell == null)
				{
					this.StartMove(this.prevTargetCell);
				}
				else
				{
					this.StopMove();
				}
				return;
			}
			Vector3 position = this.item.transform.position;
			Vector3 pathPosition = PetNavigator.instance.GetPathPosition(this.navigation[this.navIndex], this.item.transform.position.y);
			float maxDistanceDelta = (!this.IsRunning) ? this.moveSpeed : this.runSpeed;
			// Speed is in units per second, scaled by the frame time.
			this.SetPosition(Vector3.MoveTowards(position, pathPosition, maxDistanceDelta * Time.deltaTime));
			// This is 0 at z == maxDistance (minHeight) and 1 at z == minDistance (maxHeight).
			// Mathf.Lerp clamps values outside that range.
			float heightFactor = (this.item.transform.position.z - RoomItemManager.instance.maxDistance) / (RoomItemManager.instance.minDistance - RoomItemManager.instance.maxDistance);
			this.item.transform.position = new Vector3(this.item.transform.position.x, Mathf.Lerp(RoomItemManager.instance.minHeight, RoomItemManager.instance.maxHeight, heightFactor), this.item.transform.position.z);
			// Turns gradually toward the direction of travel, rotated 180 degrees about the
			// vertical axis.
			this.item.transform.rotation = Quaternion.Slerp(this.item.transform.rotation, Quaternion.LookRotation(pathPosition - position) * Quaternion.Euler(0f, 180f, 0f), 5f * Time.deltaTime);
			// A cell counts as reached within about 0.71 units (squared distance below 0.5).
			// Passing the last cell ends the move.
			if ((pathPosition - position).sqrMagnitude < 0.5f)
			{
				this.navIndex++;
				if (this.navIndex >= this.navigation.Count)
				{
					this.StopMove();
				}
			}
		}

		private void StopMove()
		{
			// Records the final position in GameData before idling.
			GameData.instance.UpdateApItem(this.item);
			this.IsMoving = false;
			this.Idle();
		}

		/// <summary>
		/// Scale depends on position, so it is recomputed on every step.
		/// </summary>
		private void SetPosition(Vector3 value)
		{
			this.item.transform.position = value;
			RoomItemManager.instance.SetScale(this.item);
			GameData.instance.UpdateApItem(this.item);
		}

		/// <summary>
		/// Only Dance starts a coroutine. Other names return null, which leaves eventCo clear so
		/// that the queue moves on next frame.
		/// </summary>
		private Coroutine PlayAnimation(EventName eventName)
		{
			if (this.playingAnimationCo != null)
			{
				return this.playingAnimationCo;
			}
			if (eventName == EventName.Dance)
			{
				this.playingAnimationCo = base.StartCoroutine(this.DancingCoroutine());
			}
			return this.playingAnimationCo;
		}

		/// <summary>
		/// The pet deactivates itself as its own deactivator for the 2-second dance, and
		/// Activate(this) later removes that entry.
		/// </summary>
		private IEnumerator DancingCoroutine()
		{
			this.Deactivate(this);
			this.anim.animator.SetBool("isDancing", true);
			yield return new WaitForSeconds(2f);
			this.anim.animator.SetBool("isDancing", false);
			this.Activate(this);
			this.playingAnimationCo = null;
			this.eventCo = null;
			yield break;
		}

		/// <summary>
		/// The roll includes 1, so a chance of 1 always plays. A failed roll returns null unless a
		/// monologue is already running.
		/// </summary>
		public Coroutine PlayMonologue(EventName eventName, float chanceToPlay = 1f)
		{
			if (this.playMonologueCo != null)
			{
				return this.playMonologueCo;
			}
			if (UnityEngine.Random.Range(0f, 1f) <= chanceToPlay)
			{
				this.playMonologueCo = base.StartCoroutine(this.PlayMonologueCoroutine(eventName));
			}
			return this.playMonologueCo;
		}

		private IEnumerator PlayMonologueCoroutine(EventName eventName)
		{
			if (eventName == EventName.Feeding)
			{
				// Each Show returns the duration to wait before continuing.
				yield return new WaitForSeconds(PetHungerMessage.Show(this.item.transform, 1.5f, out this.petMessage));
			}
			else
			{
				// Plays each line of a random monologue for the event in turn, with localization
				// keys under "Monologues/".
				string[] texts = PetMonologues.instance.GetRandomMessage(eventName.ToString());
				int index = 0;
				while (index < texts.Length)
				{
					yield return new WaitForSeconds(PetMessage.Show(this.item.transform, ScriptLocalization.Get("Monologues/" + texts[index]), out this.petMessage));
					index++;
				}
			}
			yield return null;
			this.playMonologueCo = null;
			this.eventCo = null;
			this.petMessage = null;
			yield break;
		}

		private void StopPlayingMonologue()
		{
			if (this.playMonologueCo == null)
			{
				return;
			}
			// Stopping the coroutine skips its own cleanup, so eventCo is cleared and the bubble
			// is hidden here.
			base.StopCoroutine(this.playMonologueCo);
			this.playMonologueCo = null;
			this.eventCo = null;
			if (this.petMessage != null)
			{
				this.petMessage.Hide();
			}
		}

		/// <summary>
		/// Pets are the RoomItems that have a PetAnimator. Animation and Action events go to every
		/// pet, and a Message goes to one random pet.
		/// </summary>
		public static void ReactToEvent(EventType eventType, EventName eventName)
		{
			List<PetAI> list = new List<PetAI>();
			foreach (RoomItem roomItem in RoomItemManager.instance.gameObject.GetComponentsInChildren<RoomItem>())
			{
				PetAnimator com = roomItem.GetCom<PetAnimator>();
				if (com)
				{
					list.Add(com.GetComponent<PetAI>());
				}
			}
			if (list.Count <= 0)
			{
				return;
			}
			switch (eventType)
			{
			case EventType.Animation:
			case EventType.Action:
				foreach (PetAI petAI in list)
				{
					petAI.AddEventToQueue(eventType, eventName, true);
				}
				break;
			case EventType.Message:
				list[UnityEngine.Random.Range(0, list.Count)].AddEventToQueue(eventType, eventName, true);
				break;
			}
		}

		public void AddEventToQueue(EventType eventType, EventName eventName, bool addLast = true)
		{
			if (addLast)
			{
				this.eventsQueue.AddLast(new KeyValuePair<EventType, EventName>(eventType, eventName));
			}
			else
			{
				this.eventsQueue.AddFirst(new KeyValuePair<EventType, EventName>(eventType, eventName));
			}
			this.OnAddEvent(eventType, eventName);
		}

		/// <summary>
		/// A Feeding action cuts off a running monologue at once instead of waiting for its turn in
		/// the queue.
		/// </summary>
		private void OnAddEvent(EventType eventType, EventName eventName)
		{
			if (eventType == EventType.Action)
			{
				if (eventName == EventName.Feeding)
				{
					this.StopPlayingMonologue();
				}
			}
		}

		public void DiscardEvents(EventType eventType, EventName eventName)
		{
			LinkedListNode<KeyValuePair<EventType, EventName>> next;
			for (LinkedListNode<KeyValuePair<EventType, EventName>> linkedListNode = this.eventsQueue.First; linkedListNode != null; linkedListNode = next)
			{
				// Next is saved before any removal. Earlier matches are already gone, so
				// Remove(value) deletes this very node.
				next = linkedListNode.Next;
				if (linkedListNode.Value.Key == eventType && linkedListNode.Value.Value == eventName)
				{
					this.eventsQueue.Remove(linkedListNode.Value);
					Debug.Log("Discarded event Type: " + eventType + " Name: " + eventName);
				}
			}
		}

		public void OnMoveToInventory()
		{
			Debug.Log("OnMoveToInventory guid: " + this.item.guid);
			// Ends any eating in progress.
			this.petFeeder.FinishEating();
		}

		private void ProcessEvents()
		{
			// Takes at most one event per frame, and only when no handler is running.
			if (this.eventCo == null && this.eventsQueue.Count > 0)
			{
				KeyValuePair<EventType, EventName> keyValuePair = this.eventsQueue.First<KeyValuePair<EventType, EventName>>();
				this.eventsQueue.RemoveFirst();
				switch (keyValuePair.Key)
				{
				case EventType.Animation:
					this.eventCo = this.PlayAnimation(keyValuePair.Value);
					break;
				case EventType.Message:
					this.eventCo = this.PlayMonologue(keyValuePair.Value, 1f);
					break;
				case EventType.Action:
					this.OnProcessActionEvent(keyValuePair.Value);
					break;
				}
				Debug.Log(string.Concat(new object[]
				{
					"Process event. Type: ",
					keyValuePair.Key,
					" Name: ",
					keyValuePair.Value
				}));
			}
		}

		private void OnProcessActionEvent(EventName eventName)
		{
			// InitFeeding re-runs the feeder setup with true and does not block the queue. Feeding
			// starts Feed, which holds the queue until it ends.
			if (eventName != EventName.InitFeeding)
			{
				if (eventName == EventName.Feeding)
				{
					this.eventCo = base.StartCoroutine(this.Feed());
				}
			}
			else
			{
				this.petFeeder.Init(this, true);
			}
		}

		public struct PetStatus
		{
			public float hungerValue;

			public DateTime nextFeedingTime;
		}
	}
}
