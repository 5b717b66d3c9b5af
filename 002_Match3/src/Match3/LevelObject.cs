/*
 * A board piece driven by a state machine. UpdateObject runs the per-frame handler for the current
 * state, and SetState runs the entry actions for a state once, telling the level when the piece
 * starts or stops an action. Once Destroying is set, SetState ignores every change; only Reset,
 * which writes the state directly, leaves it when the piece goes back to the cache. A "destroy"
 * animation later sends the Destroy event, which unbinds the cell and caches the piece. An
 * optional locker absorbs hits and matches, follows the piece while it falls, and shares its
 * alpha.
 */
using System.Collections;
using UnityEngine;

namespace Match3
{
    public class LevelObject : MonoBehaviour2D, ICacheable
    {
        public int id;
        public int editorSortId;

        public bool doNotSpawnOnLoad;

        public int matchId = -1;
        public bool fallable = true;
        public bool fallBounce = true;
        public bool draggable = true;
        public bool isSpawnable = true;

        public bool isHitCellOnDestroy = true;

        /// <summary>
        /// A value of -1 means no replacement. Bomb only uses values above zero, as an index into
        /// level.levelObjects.
        /// </summary>
        public int replaceTo = -1;
		public GameObject onBreakEffect;
        /// <summary>
        /// While set, OnMatch and OnHit go to the locker instead of this piece, and CanMove is
        /// false.
        /// </summary>
        internal LevelObjectLocker locker;
        internal Level level;

        /// <summary>
        /// Set by Init and again when the piece arrives from a portal.
        /// </summary>
        internal LevelCell firstCell;
        internal LevelCell cell;
        /// <summary>
        /// The start point of swap movement, and it is also read by the bounce and sideways-speed
        /// checks in UpdateFalling and SetCell.
        /// </summary>
        internal LevelCell previousCell;

        /// <summary>
        /// Fall speed in local units per second. It is negative while the piece is moving back up
        /// after a bounce.
        /// </summary>
        internal float _speed;
        internal bool _isBounced;
        /// <summary>
        /// Counts down from 1 at three units per second in UpdateDestroyEffect. Reset sets it back
        /// to 1.
        /// </summary>
        internal float _destroyEffect = 1f;
        /// <summary>
        /// Kept in level.time. Falling pieces refresh it every frame, so pieces above can see that
        /// it is still moving.
        /// </summary>
        internal float lastStateChangeTime;
        private float lastBounceTime;
        private int _countBouncesTotal;

        public enum LevelObjectState
        {
            Idle,
            Falling,
            Effect,
            ChangingIn,
            ChangingStay,
            ChangingOut,
            Destroying,
            GoIntoPortal,
            GoFromPortal,
            Spawning,
            SpawningResorting
        }

        private Vector3 finalVector;

        public enum LevelObjectDestroyType
        {
            Minimize,
            Hide
        }

        internal LevelObjectDestroyType destroyType = LevelObjectDestroyType.Minimize;

        private LevelObjectState _state = LevelObjectState.Idle;
        /// <summary>
        /// Called every frame while the piece is in Effect. The piece only leaves Effect through
        /// EndEffect or another SetState.
        /// </summary>
        private System.Action<LevelObject> _effect = null;
        /// <summary>
        /// The spawn start point. Spawn alpha and scale are computed from the distance left between
        /// this point and the cell.
        /// </summary>
        private Vector3 _createPosition;
        private float _changingActionStartTime;
        /// <summary>
        /// Frames spent in ChangingStay. It is zeroed each time the piece enters that state.
        /// </summary>
        internal int _stayCount = 0;
        private int _countFramesBounced = 0;
        internal ChangeItemLevelAction action = null;
        public bool appeared = false;

        /// <summary>
        /// Receives animator events by name. Destroy sends the piece to the cache, Appeared settles
        /// it into Idle, and any unknown name is only logged.
        /// </summary>
        public void OnAnimationEvent(string eventName)
        {
            switch (eventName)
            {
                case "Destroy":
                    DoDestroy();
                    break;
                case "Appeared":
                    SetState(Match3.LevelObject.LevelObjectState.Idle);
                    StopAnimation();
                    break;
                case "Stop":
                    StopAnimation();
                    break;
                default:
                    Debug.Log("Animation Event Not Processed: " + eventName);
                    break;
            }
        }

        public void PlayAnimation(string name, float time = 0)
        {
            if (_animator)
            {
                // A state that is already playing on layer 0 is not restarted, so repeated calls
                // do not reset the animation.
                if (!_animator.GetCurrentAnimatorStateInfo(0).IsName(name))
                {
                    _animator.Play(name, 0, time);
                }
            }
        }

        public void StopAnimation()
        {
        }

        internal bool IsBusy
        {
            get
            {
                // Idle and ChangingStay count as free; every other state, Destroying included,
                // counts as busy.
                return _state != LevelObjectState.Idle && _state != LevelObjectState.ChangingStay;
            }
        }

        public bool CanMove
        {
            get
            {
                // Reads cell without a null check, so a cell must be bound first.
                return !locker && !cell.hasLockerOrLockedByTime && !IsBusy;
            }
        }

        public LevelObjectState State
        {
            get
            {
                return _state;
            }
        }

        public bool IsStayAndWaiting
        {
            get
            {
                return State == LevelObjectState.ChangingStay || State == LevelObjectState.Idle;
            }
        }

        public GameObject prefabSource { get; set; }
		
        public override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Must run before any update. It binds this piece and the cell to each other and records
        /// the current local position as the spawn start. Passing createFromCellData false skips
        /// building a locker from the cell data.
        /// </summary>
        public void Init(Level level, LevelCell cell, bool createFromCellData = true)
        {
            this.level = level;
            this.cell = this.firstCell = cell;
            cell.levelObject = this;

            StopAnimation();

            _createPosition = _transform.localPosition;
            if (createFromCellData)
            {
                CreateLocker();
            }
            AfterInit();
        }

        public virtual void AfterInit()
        {
        }

        public void DestroyContent()
        {
            DestroyLocker();
        }

        public void DestroyLocker()
        {
            if (locker)
            {
                level.PutToCache(locker);
                locker = null;
            }
        }

        public void CreateLocker()
        {
            DestroyLocker();
            // A negative levelObjectBlockerId in the cell data means no locker. Otherwise it
            // indexes level.levelObjectsLockers, and any old locker is cached first so there is
            // never more than one.
            if (cell.data != null && cell.data.levelObjectBlockerId >= 0)
            {
                GameObject lockerPrefab = level.levelObjectsLockers[cell.data.levelObjectBlockerId];
                GameObject lockerGO = GameObject.Instantiate(lockerPrefab, transform.position, Quaternion.identity);
                locker = lockerGO.GetComponent<LevelObjectLocker>();
                locker.prefabSource = lockerPrefab;
                locker.Init(this);
            }
        }

        /// <summary>
        /// A locker takes the whole match. Otherwise a swapped-in piece in ChangingStay drops to
        /// Idle, snapping to its cell and reporting a stop, before the hit hook runs with isMatch
        /// true.
        /// </summary>
        public virtual void OnMatch(float delay)
        {
            if (locker)
            {
                locker.OnDestroyLocker(delay);
                return;
            }
            if (IsStayAndWaiting)
            {
                SetState(LevelObjectState.Idle);
            }
            OnLevelObjectHit(true, delay);
        }

        public virtual void OnHit(float delay)
        {
            if (locker)
            {
                locker.OnDestroyLocker(delay);
                return;
            }
            // Unlike OnMatch, a plain hit is ignored while the cell is time-locked.
            if(cell && cell.isLockedByTime)
            {
                return;
            }
            OnLevelObjectHit(false, delay);
        }

        protected virtual void OnLevelObjectHit(bool isMatch, float delay)
        {
        }

        /// <summary>
        /// Runs the handler for the current state and then updates the locker. Idle, GoIntoPortal
        /// and SpawningResorting handlers do nothing here.
        /// </summary>
        public void UpdateObject()
        {
            switch (_state)
            {
                case LevelObjectState.Idle:
                    UpdateIdle();
                    break;
                case LevelObjectState.Falling:
                    UpdateFalling(false);
                    break;
                case LevelObjectState.Effect:
                    UpdateEffect();
                    break;
                case LevelObjectState.ChangingIn:
                    UpdateChangingIn();
                    break;
                case LevelObjectState.ChangingOut:
                    UpdateChangingOut();
                    break;
                case LevelObjectState.ChangingStay:
                    UpdateChangingStay();
                    break;
                case LevelObjectState.Destroying:
                    UpdateDestroying();
                    break;
                case LevelObjectState.Spawning:
                    UpdateSpawning();
                    break;
                case LevelObjectState.SpawningResorting:
                    UpdateSpawningResorting();
                    break;
                case LevelObjectState.GoIntoPortal:
                    UpdateGoIntoPortal();
                    break;
                case LevelObjectState.GoFromPortal:
                    UpdateGoFromPortal();
                    break;
            }
            if (locker)
            {
                locker.UpdateLocker();
            }
        }

        void UpdateGoIntoPortal()
        {
        }

        void UpdateGoFromPortal()
        {
            UpdateFalling(true);
        }

        void UpdateSpawning()
        {
            // Alpha and scale are taken from the distance left before this frame's fall step moves
            // the piece.
            ApplySpawnAlpha();
            ApplySpawnScale();
            UpdateFalling(true);
        }

        void UpdateSpawningResorting()
        {
        }

        protected virtual void UpdateDestroying()
        {
        }

        /// <summary>
        /// Only clears the cell link if the cell has not already passed to another piece. The piece
        /// is then sent back to the level's cache.
        /// </summary>
        void DoDestroy()
        {
			if (cell && cell.levelObject == this)
			{
				cell.levelObject = null;
			}
            
			DestroyContent();
			level.PutToCache(this);
        }

        /// <summary>
        /// Scale follows a smooth curve from full size to zero as the counter drops. At counter
        /// 0.5, after about 1/6 second, the scale is 0.5. It reports done once the counter is below
        /// zero, after about 1/3 second.
        /// </summary>
        bool UpdateDestroyEffect()
        {
            _destroyEffect -= level.deltaTime * 3f;
            _transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, Mathf.SmoothStep(1f, 0f, _destroyEffect));
            return _destroyEffect < 0f;
        }

        protected virtual void UpdateChangingStay()
        {
            _stayCount++;
            // While any piece waits in ChangingStay, the level is asked every frame to check for
            // matches.
            level._updateMatches = true;
        }

        void UpdateChangingOut()
        {
            // Moves back from previousCell over 0.33 seconds, then Idle. At 0.165 s, t is 0.5 and
            // the piece is halfway.
            float time = (Time.time - _changingActionStartTime) / 0.33f;
            float t = Mathf.Min(1.0f, time);
            if (time >= 1.0f)
            {
                _transform.position = cell._transform.localPosition;
                SetState(LevelObjectState.Idle);
                return;
            }
            _transform.position = Vector3.Lerp(previousCell._transform.localPosition, cell._transform.localPosition, Mathf.SmoothStep(0, 1f, t));
        }

        void UpdateChangingIn()
        {
            // The same 0.33-second move as ChangingOut, but it ends in ChangingStay, where match
            // checking and OnStay run.
            float time = (Time.time - _changingActionStartTime) / 0.33f;
            float t = Mathf.Min(1.0f, time);
            if (time >= 1.0f)
            {
                _transform.position = cell._transform.localPosition;
                SetState(LevelObjectState.ChangingStay);
                return;
            }
            _transform.position = Vector3.Lerp(previousCell._transform.localPosition, cell._transform.localPosition, Mathf.SmoothStep(0, 1f, t));
        }

        protected virtual void UpdateEffect()
        {
            if (_effect != null)
            {
                _effect(this);
                return;
            }
            SetState(LevelObjectState.Idle);
        }

        /// <summary>
        /// Used for Falling, Spawning and GoFromPortal. Speed grows by acceleration and is capped.
        /// The piece moves toward its cell, and any step that would pass the cell either goes to a
        /// portal, carries on into the next cell, or lands with a possible single bounce.
        /// </summary>
        void UpdateFalling(bool isSpawning)
        {
            lastStateChangeTime = level.time;
            // A piece that cannot fall, or whose cell holds a locker, settles at once.
            if (!fallable || cell.hasLocker)
            {
                SetState(LevelObjectState.Idle);
                return;
            }
            // For example, an acceleration of 20 with deltaTime 0.02 adds 0.4 to the speed each
            // frame.
            float speedup = level.gemFallingAcceleration * level.deltaTime;
            _speed += speedup;
            if (_speed > level.maxFallSpeed)
            {
                _speed = level.maxFallSpeed;
            }

            LevelCell bc = cell.GetBottomCell();
            if (bc && bc.levelObject && bc.levelObject.State == LevelObjectState.Falling && bc.levelObject._speed > _speed)
            {
                if ((bc.levelObject._transform.localPosition - _transform.localPosition).sqrMagnitude < 1.5f)
                {
                    // Catches up with a faster falling piece just below by averaging the two
                    // speeds: 4 and 6 give 5.
                    _speed = (bc.levelObject._speed + _speed) * 0.5f;
                }
            }

            finalVector = cell._transform.localPosition - _transform.localPosition;
            float finalDistance = finalVector.magnitude;

            if (_speed > 0)
            {
                Vector3 fallVector = finalVector.normalized;
                float moveLength = _speed * level.deltaTime;

                // At the cell centre the direction vector is zero, so the piece moves straight
                // down instead.
                if (finalDistance < 0.01f)
                {
                    fallVector = Vector3.down;
                }
                if (moveLength <= finalDistance)
                {
                    _transform.localPosition += moveLength * fallVector;
                }
                else
                {
					if (cell != null)
                    {
                        // A free, unlocked portal target takes priority over falling further down.
                        if (cell.portalTo && !cell.portalTo.hasLockerOrLockedByTime && !cell.portalTo.levelObject)
                        {
                            level.OnLevelObjectGoToPortal(this);
                        }
                        else
                        {
                            LevelCell cellToFall = cell.GetBottomCellToFallDown();
                            if (cellToFall == null)
                            {
                                if (fallBounce)
                                {
                                    LevelCell bottomCell = cell.GetBottomCell();
                                    // The piece settles without bouncing if it has already
                                    // bounced, or if the piece below changed state in the last
                                    // 0.15 s or is still falling.
                                    if (_isBounced || (bottomCell && bottomCell.levelObject && (level.time - bottomCell.levelObject.lastStateChangeTime < 0.15f || bottomCell.levelObject.State == LevelObjectState.Falling)))
                                    {
                                        SetState(LevelObjectState.Idle);
                                    }
                                    else if (previousCell != null && previousCell.y - cell.y == 1 && previousCell.x - cell.x == 0)
                                    {
                                        if (!bc || !bc.levelObject || bc.levelObject.State != LevelObjectState.Falling || Time.time - bc.levelObject.lastStateChangeTime > 0.1f)
                                        {
                                            // Speed is reversed and reduced. For example, speed 10
                                            // with a reduction of 0.3 becomes -3, and the
                                            // negative-speed branch below moves the piece back.
                                            _speed = -_speed * level.gemBouceSpeedReduction;
                                            level.PlaySound(level.levelAudios.bounce, 1.0f);
                                            _isBounced = true;
                                            _countFramesBounced++;
                                            lastBounceTime = Time.time;
                                            _countBouncesTotal++;
                                        } else
                                        {
                                            // The piece below started falling less than 0.1 s ago,
                                            // so this piece snaps to its cell instead of bouncing.
                                            _transform.localPosition = cell._transform.position;
                                        }
                                    }
                                    else
                                    {
                                        SetState(LevelObjectState.Idle);
                                    }
                                }
                                else
                                {
                                    SetState(LevelObjectState.Idle);
                                }
                            }
                            else
                            {
                                // The step splits at the cell centre. With moveLength 0.3 and
                                // finalDistance 0.1, the piece moves 0.1 toward its cell and 0.2
                                // toward the next cell.
                                Vector3 normalMoveVector = finalDistance * fallVector;
                                Vector3 brick = (cellToFall._transform.position - cell._transform.position).normalized;
                                normalMoveVector += (moveLength - finalDistance) * brick;
                                _transform.localPosition += normalMoveVector;
                                SetCell(cellToFall);
                                // A spawning or portal piece becomes a normal Falling piece on its
                                // first change of cell.
                                if (isSpawning)
                                {
                                    SetState(LevelObjectState.Falling);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Negative speed moves the piece opposite to down. Acceleration brings the speed
                // back above zero on later frames.
                _countFramesBounced++;
                float moveLength = _speed * level.deltaTime;
                _transform.localPosition += moveLength * Vector3.down;
            }
            // The locker has its own transform, so it is moved to match the piece.
            if (locker)
            {
                locker._transform.localPosition = _transform.localPosition;
            }
        }

        void UpdateIdle()
        {
        }

        /// <summary>
        /// The callback runs every frame from UpdateEffect until EndEffect clears it and sets the
        /// next state, which is Idle by default.
        /// </summary>
        public void BeginEffect(System.Action<LevelObject> effect)
        {
            _effect = effect;
            SetState(LevelObjectState.Effect);
        }

        public void EndEffect(LevelObjectState newState = LevelObjectState.Idle)
        {
            _effect = null;
            SetState(newState);
        }

        public void SetState(LevelObjectState newState)
        {
            // Destroying cannot be left here, and setting the same state again is ignored, so
            // entry actions run once per real change.
            if (_state == LevelObjectState.Destroying)
                return;
            if (_state == newState)
            {
                return;
            }
            lastStateChangeTime = level.time;
            LevelObjectState oldState = _state;
            _state = newState;
            switch (_state)
            {
                case LevelObjectState.Idle:
                    _speed = 0;
                    if (cell)
                    {
                        // Entering Idle resets the speed and snaps the piece onto its cell's
                        // position.
                        _transform.localPosition = cell._transform.position;
                    }
                    level.OnGemStopAction(this);
                    break;
                case LevelObjectState.Falling:
                    _isBounced = false;
                    _countFramesBounced = 0;
                    level.OnGemBeginAction(this);
                    LevelCell bc = cell.GetBottomCell();
                    // A piece starting to fall just behind a falling one (less than 1.1 apart)
                    // begins at 95% of that piece's speed.
                    if (bc != null && bc.levelObject != null && bc.levelObject.State == LevelObjectState.Falling)
                    {
                        if ((bc.levelObject._transform.localPosition - _transform.localPosition).magnitude < 1.1f)
                        {
                            _speed = bc.levelObject._speed * .95f;
                        }
                    }
                    break;
                case LevelObjectState.Effect:
                    if (_effect == null)
                    {
                        // Effect with no callback falls straight through to Idle.
                        SetState(LevelObjectState.Idle);
                    }
                    else
                    {
                        level.OnGemBeginAction(this);
                    }
                    break;
                case LevelObjectState.Destroying:
                    // The cell and the level are told before the cell link is cleared. The
                    // "destroy" animation's Destroy event later calls DoDestroy.
                    cell.OnLevelObjectDestroying();
                    level.OnGemDestroyed(this);
                    level.OnGemBeginAction(this);
                    if (cell && cell.levelObject == this)
                    {
                        cell.levelObject = null;
                    }
                    PlayAnimation("destroy");
				if (onBreakEffect) {
					GameObject effect = GameObject.Instantiate (onBreakEffect, _transform.position, Quaternion.identity);
					Gem gem = this as Gem;
					if (gem != null) {
						// Gem colours are sent to the break effect. Effects without a Play
						// receiver ignore the message.
						effect.SendMessage ("Play", new SpriteParticles.SpriteParticlesParameters() {
							color1 = gem.color1,
							color2 = gem.color2,
						}, SendMessageOptions.DontRequireReceiver);
					}
				}
                    break;
                case LevelObjectState.ChangingIn:
                    _changingActionStartTime = Time.time;
                    level.OnGemBeginAction(this);
                    break;
                case LevelObjectState.ChangingStay:
                    if (action != null)
                    {
                        action.OnStay(this);
                    }
                    _stayCount = 0;
                    level.OnGemStopAction(this);
                    break;
                case LevelObjectState.ChangingOut:
                    _changingActionStartTime = Time.time;
                    level.OnGemBeginAction(this);
                    break;
                case LevelObjectState.Spawning:
                    level.OnGemBeginAction(this);
                    _isBounced = false;
                    PlayAnimation("appear_spawn");
                    break;
                case LevelObjectState.SpawningResorting:
                    level.OnGemBeginAction(this);
                    _isBounced = false;
                    StartCoroutine(SpawnResortAnimation());
                    break;
                case LevelObjectState.GoIntoPortal:
                    // Order 256 draws the piece above the others while it goes into the portal.
                    SetOrder(256);
                    level.OnGemStopAction(this);
                    PlayAnimation("go_to_portal");
                    break;
                case LevelObjectState.GoFromPortal:
                    _speed *= .95f;
                    firstCell = cell;
                    // The piece reappears 0.9 of a cell above its new cell, and that point becomes
                    // the new spawn start.
                    _transform.localPosition = cell._transform.position + new Vector3(0, level.cellSize * .9f);
                    _createPosition = _transform.localPosition;
                    _isBounced = false;
                    level.OnGemBeginAction(this);
                    PlayAnimation("appear_spawn");
                    break;
            }
            // Leaving Spawning forces full alpha and scale, since the cubic fade may stop short of
            // 1.
            if (oldState == LevelObjectState.Spawning)
            {
                SetAlpha(SmoothAlpha(1f));
                _transform.localScale = Vector3.one;
            }
            // The subclass hook runs after the entry actions and the spawn cleanup.
            OnStateChange(_state, oldState);
        }

        IEnumerator SpawnResortAnimation()
        {
            PlayAnimation("hidden");
            // A random delay of 0 to 0.5 s, followed by a random choice of left or right, staggers
            // the resort animations across pieces.
            yield return new WaitForSeconds(Random.Range(0f, 0.5f));
            PlayAnimation(Random.value > 0.5f ? "appear_resort_left" : "appear_resort_right");
        }

        public virtual bool OnClick()
        {
            return false;
        }

        protected virtual void OnStateChange(LevelObjectState newState, LevelObjectState oldState)
        {
        }

        void ApplySpawnAlpha()
        {
            float alpha = 1f;
            // The ratio of squared distances from the cell. For example, starting 2 above and now
            // 1 above gives 4 and 1, so alpha is 0.75, about 0.42 after cubing.
            float delta = (cell._transform.position - _createPosition).sqrMagnitude;
            float deltaCurrent = (_transform.position - cell._transform.position).sqrMagnitude;
            alpha = 1f - (deltaCurrent / delta);
            switch (State)
            {
                case LevelObjectState.GoIntoPortal:
                    alpha = 1f - alpha;
                    break;
                case LevelObjectState.GoFromPortal:
                    break;
                case LevelObjectState.Spawning:
                    break;
                case LevelObjectState.SpawningResorting:
                    break;
            }
            SetAlpha(SmoothAlpha(alpha > 0 ? alpha : 0));
        }

        void ApplySpawnScale()
        {
            // Uses the same distance ratio as ApplySpawnAlpha, applied to scale. Values below zero
            // are clamped before cubing.
            float scale = 1f;
            float delta = (cell._transform.position - _createPosition).sqrMagnitude;
            float deltaCurrent = (_transform.position - cell._transform.position).sqrMagnitude;
            scale = 1f - (deltaCurrent / delta);
            switch (State)
            {
                case LevelObjectState.GoIntoPortal:
                    scale = 1f - scale;
                    break;
                case LevelObjectState.GoFromPortal:
                    break;
                case LevelObjectState.Spawning:
                    break;
                case LevelObjectState.SpawningResorting:
                    break;
            }
            SetScale(SmoothAlpha(scale > 0 ? scale : 0));
        }

        public override void SetAlpha(float alpha)
        {
            base.SetAlpha(alpha);
            // The locker fades together with its piece.
            if (locker)
            {
                locker.SetAlpha(alpha);
            }
        }

        float SmoothAlpha(float t)
        {
            // Cubing keeps small values small: 0.5 becomes 0.125.
            return t * t * t;
        }

        /// <summary>
        /// Moves the cell binding and remembers the old cell. A null next cell puts the piece on
        /// the level's free list.
        /// </summary>
        public void SetCell(LevelCell nextCell)
        {
            LevelCell pc = previousCell;
            previousCell = cell;
            cell = nextCell;
            if (nextCell)
            {
                nextCell.levelObject = this;
            }
            if (previousCell)
            {
                previousCell.levelObject = null;
            }
            _isBounced = false;
            if (!nextCell)
            {
                level.freeLevelObjects.Add(this);
            }
            // Speed is multiplied by 1.42 when the move into the previous cell kept the column and
            // this move shifts the column by one.
            if (pc && previousCell && cell
                && pc.x == previousCell.x && Mathf.Abs(previousCell.x - cell.x) == 1)
            {
                _speed *= 1.42f;
            }
        }

        public virtual void OnNearMatch()
        {
        }

        /// <summary>
        /// Returns the piece to its pooled defaults. It writes _state directly, so it is the only
        /// shown way out of Destroying.
        /// </summary>
        public virtual void Reset()
        {
            level.OnGemStopAction(this);
            DestroyContent();
			level.freeLevelObjects.Remove (this);
            StopAnimation();

            if (cell && cell.levelObject == this)
            {
                cell.levelObject = null;
            }
            previousCell = null;
            firstCell = cell = null;
            _state = LevelObjectState.Idle;
            _isBounced = false;
            _destroyEffect = 1f;
            destroyType = LevelObjectDestroyType.Minimize;
            action = null;
            appeared = false;
            _transform.localPosition = Vector3.zero;
            _transform.localRotation = Quaternion.identity;
            SetScale(1f);
            SetAlpha(1f);
            SetOrder(0);
        }
    }
}
