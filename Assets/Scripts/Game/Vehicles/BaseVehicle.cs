using System;

/// <summary>
/// Vehicle actions are controlled by this class.
/// </summary>
public abstract class BaseVehicle : Serializer.SerializableObject {
	/// <summary>
	/// Base class for all vehicle states.
	/// </summary>
	public abstract class State : Serializer.SerializableObject {
        public abstract bool Driving {
            get;
        }

        public abstract bool IsLockedConnection {
            get;
        }

        public abstract Route.Position CurrentPosition {
            get;
        }
		
		public virtual bool CanSell {
			get {
				return true;
			}
		}
		
		public virtual bool CanChangeDriver {
			get {
				return false;
			}
		}
		
		public virtual Connection GetConnection {
			get {
				return null;
			}
		}
		
		public virtual Depot GetDepot {
			get {
				return null;
			}
		}


        private Vehicle vehicle;
		private State nextState;
        private bool active;

		public Vehicle Vehicle {
			get {
				return vehicle;
			}
		}
		
		protected State NextState {
			get {
				return nextState;
			}
			// Replacing or clearing the queued state destroys the one queued before.
			set {
				if (nextState != null)
				{
					nextState.Destroy();
				}
				nextState = value;
			}
		}
		
		public bool HasNextState {
			get {
				return nextState != null;
			}
		}
		
		protected bool IsActive {
			get {
				return active;
			}
		}


        public State(Serializer.LoadConstructor loadConstructor) {
        }

		protected State(Vehicle vehicle) {
			this.vehicle = vehicle;
		}


		/// <summary>
		/// Activates the next state.
		/// </summary>
		protected void ActivateNextState() {
			// The queued state is taken out of the field before the switch, because the
			// CurrentState setter destroys this state, and Destroy would otherwise destroy the
			// state being activated.
			State nextState = this.nextState;
			this.nextState = null;
			
			// Change to next state
			vehicle.CurrentState = nextState;
		}


		/// <summary>
		/// Called when the state gets deleted.
		/// </summary>
		public virtual void Destroy() {
			// A state owns its queued next state, so destroying it destroys that one too.
			if (nextState != null) {
				nextState.Destroy();
			}
		}
		
		/// <summary>
		/// Called when the state gets entered.
		/// </summary>
		public virtual void Enter() {
            active = true;
        }

		/// <summary>
		/// Called when the state gets exited.
		/// </summary>
		public virtual void Exit() {
            active = false;
        }

		/// <summary>
		/// Called periodically and the connection lock gains are lost.
		/// </summary>
		public virtual void Wait() {
		}

		/// <summary>
		/// Called periodically to update game logic.
		/// </summary>
		public virtual void Tick(float deltaTime) {
		}

        /// <summary>
		/// Tries to go to the given connection.
		/// </summary>
		public abstract bool GoToConnection(Connection connection, bool immediately);

        /// <summary>
		/// Tries to go to the given depot.
		/// </summary>
		public abstract (bool, float) GoToDepot(Depot depot, bool immediately);

		/// <summary>
		/// Forces the vehicle to switch to the given connection.
		/// </summary>
		public abstract void ForceSwitchConnection(Connection connection);
		
		/// <summary>
		/// Attempts to reroute the vehicle out of a closed connection.
		/// </summary>
		public abstract void Reroute();

        public abstract void Crash();



        /// <summary>
        /// These run only while registered through RegisterClosureUpdate.
        /// </summary>
        protected virtual void ClosureAdded()
        {
        }

        protected virtual void ClosureRemoved()
        {
        }

        protected void RegisterClosureUpdate()
        {
            // Only road and rail vehicles subscribe; other travel types get no closure callbacks.
            switch (Vehicle.TravelType)
            {
                case TravelType.Road:
                    Map.roads.onClosureAdd += ClosureAdded;
                    Map.roads.onClosureRemove += ClosureRemoved;
                    break;
                case TravelType.Rail:
                    Map.rails.onClosureAdd += ClosureAdded;
                    Map.rails.onClosureRemove += ClosureRemoved;
                    break;
            }
        }

        /// <summary>
        /// Must run while TravelType is the same as at registration, or the handlers stay attached
        /// to the map events.
        /// </summary>
        protected void UnregisterClosureUpdate()
        {
            switch (Vehicle.TravelType)
            {
                case TravelType.Road:
                    Map.roads.onClosureAdd -= ClosureAdded;
                    Map.roads.onClosureRemove -= ClosureRemoved;
                    break;
                case TravelType.Rail:
                    Map.rails.onClosureAdd -= ClosureAdded;
                    Map.rails.onClosureRemove -= ClosureRemoved;
                    break;
            }
        }


        void Serializer.SerializableObject.Serialize(Serializer serializer) {
            serializer.Serialize(ref vehicle);
            // Save and load must use this same order: vehicle, queued state, active flag, then
            // subclass data.
            serializer.Serialize(ref nextState);
            serializer.Serialize(ref active);

            Serialize(serializer);
        }
        protected abstract void Serialize(Serializer serializer);
    }





    private State currentState;
    
    /// <summary>
	/// The current state of the vehicle.
	/// </summary>
	protected State CurrentState {
		get {
			return currentState;
		}
		set {
			// Needs an existing state, so InitializeState must run first. The old state is exited
			// before it is destroyed, and the event fires only after the new state has entered.
			currentState.Exit();
			currentState.Destroy();
			currentState = value;
			currentState.Enter();
            
            OnStateChanged?.Invoke(currentState);
        }
	}



    public event Action<State> OnStateChanged;



    public BaseVehicle(Serializer.LoadConstructor loadConstructor) {
    }

    internal BaseVehicle() {
    }



	/// <summary>
	/// Initializes the vehicle with a custom state.
	/// </summary>
	protected void InitializeState(State state) {
		// The first state has no predecessor to exit or destroy, and no state-change event is
		// raised.
		currentState = state;
        state.Enter();
    }

	/// <summary>
	/// Updates the state of the vehicle.
	/// </summary>
	protected void ChangeState(ref State state) {
        State newState = state;
        // The caller's variable is cleared so it no longer refers to the state that now becomes
        // current.
        state = null;

        currentState.Exit();
        currentState.Destroy();
		currentState = newState;
		currentState.Enter();

        OnStateChanged?.Invoke(currentState);
    }



    void Serializer.SerializableObject.Serialize(Serializer serializer) {
        serializer.Serialize(ref currentState);

        // Saves older than version 31 hold an extra flag that is read and dropped so the rest of
        // the data lines up.
        if (serializer.Version < 31)
        {
            bool forceCloseLock = false;
            serializer.Serialize(ref forceCloseLock);
        }

        Serialize(serializer);
    }
    protected abstract void Serialize(Serializer serializer);
}
