namespace JALVAVEL.Setup.UI
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Maps a page type plus its exit condition to the next page type, with a null page type
    /// standing for both the start before any page and the application exit. The transition table
    /// is static and shared, so only one instance may ever be built: a second constructor call
    /// would add the same keys again and the list-form Add would throw on the duplicate key.
    /// </summary>
    public class UiStateProcessor
    {
        /// <summary>
        /// Exiting conditions.
        /// </summary>
        public enum PageExit
        {
            Next,
            Cancel,
            Back,
            Modify,
            Uninstall,
            Repair
        }
        /// <summary>
        /// Transitions table
        /// </summary>
        private static readonly ConditionExitsTable<State, Tuple<Type, Func<bool>>> Transitions = new ConditionExitsTable<State, Tuple<Type, Func<bool>>>();

        /// <summary>
        /// Next state transition function.
        /// </summary>
        /// <param name="page">Current UI page.</param>
        /// <param name="next">Current page exit condition.</param>
        /// <returns>Type of next UI page.</returns>
        /// <exception cref="Exception">The exception that is thrown when forbidden transition demanded.</exception>
        public Type Process(object page, PageExit next)
        {
            // A null page is a valid state here and yields a null state type, which matches the
            // entry registered by InitNullPage.
            var state = page?.GetType();
            var stateExit = new State(state, next);
            // A page/exit pair absent from the table is a wiring error, not a user choice, so it
            // throws rather than returning null, because null already means close the application.
            if (!Transitions.TryGetValue(stateExit, out var transitions))
                throw new System.Exception("Invalid page transition: " + state + " -> " + next);

            // Candidates are tried in registration order and the first whose condition holds wins,
            // so a null-condition fallback must come last or it hides every entry after it.
            foreach (var entry in transitions)
            {
                if (entry.Item2 == null || entry.Item2.Invoke())
                {
                    this.Log(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LogLevel.Verbose, "Page transition: " + state + " -> " + next + " = " + entry.Item1);
                    return entry.Item1;
                }
            }
            // Only reached when every candidate has a condition and all are false, as for
            // MaintenancePage.Repair or Uninstall never, but possible if a list is built without
            // an unconditional fallback.
            throw new System.Exception("Invalid page transition: " + state + " -> " + next + " " + transitions);
        }

        /// <summary>
        /// Dictionary key of the transition table. Equality and hash use both the page type and the
        /// exit, so the same page with different exits keeps separate entries.
        /// </summary>
        private class State
        {
            public State(Type state, PageExit exit)
            {
                _state = state;
                _exit = exit;
            }

            private readonly Type _state;
            private readonly PageExit _exit;

            /// <summary>Determines whether the specified state is equal to the current state.</summary>
            /// <returns>true if the specified state is equal to the current state; otherwise, false.</returns>
            /// <param name="other">The state to compare with the current state. </param>
            private bool Equals(State other)
            {
                return _state == other._state && _exit == other._exit;
            }

            /// <summary>Determines whether the specified object is equal to the current object.</summary>
            /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
            /// <param name="obj">The object to compare with the current object. </param>
            /// <filterpriority>2</filterpriority>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((State) obj);
            }

            /// <summary>Serves as a hash function for a particular type. </summary>
            /// <returns>A hash code for the current <see cref="T:System.Object"></see>.</returns>
            /// <filterpriority>2</filterpriority>
            public override int GetHashCode()
            {
                unchecked
                {
                    // Multiplying by the prime 397 spreads the type hash before mixing in the exit
                    // value; unchecked lets the product wrap instead of throwing on overflow. A
                    // null type hashes as 0, so the start state still works as a key.
                    return ((_state != null ? _state.GetHashCode() : 0)*397) ^ (int) _exit;
                }
            }

            public static bool operator ==(State left, State right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(State left, State right)
            {
                return !Equals(left, right);
            }
        }

        /// <summary>
        /// When exit defines current state then current state can be
        /// changed depending on user input or external events using conditions.
        /// </summary>
        /// <typeparam name="TKey">Transition index type.</typeparam>
        /// <typeparam name="TValue">Transition condition and target state.</typeparam>
        private class ConditionExitsTable<TKey, TValue>
        {
            private readonly Dictionary<TKey, List<TValue>> _data = new Dictionary<TKey, List<TValue>>();

            public void Add(TKey k, TValue v)
            {
                // The single-value overload appends to an existing list, so repeated calls for one
                // key build an ordered candidate list.
                if (_data.TryGetValue(k, out var list))
                {
                    list.Add(v);
                    return;
                }
                _data.Add(k, new List<TValue> {v});
            }
            public void Add(TKey k, System.Collections.Generic.IEnumerable<TValue> v)
            {
                // The list overload uses Dictionary.Add and throws ArgumentException if the key
                // already exists, so each page/exit pair must be given its whole list in one call.
                _data.Add(k, new List<TValue>(v));
            }

            public bool TryGetValue(TKey k, out List<TValue> value)
            {
                return _data.TryGetValue(k, out value);
            }
        }

        /// <summary>
        /// Add a transition with conditions.
        /// </summary>
        /// <param name="current">Current page state (type).</param>
        /// <param name="exit">Page exit condition.</param>
        /// <param name="conditions">Conditions and target page.</param>
        private void AddTransition(Type current, PageExit exit, System.Collections.Generic.IEnumerable<Tuple<Type, Func<bool>>> conditions)
        {
            var st = new State(current, exit);
            Transitions.Add(st, conditions);
        }

        /// <summary>
        /// Add a transition.
        /// </summary>
        /// <param name="current">Current page state (type).</param>
        /// <param name="exit">Page exit condition.</param>
        /// <param name="target">Target page.</param>
        private void AddTransition(Type current, PageExit exit, Type target)
        {
            var st = new State(current, exit);
            Transitions.Add(st, new Tuple<Type, Func<bool>>(target, null));
        }

        /// <summary>
        /// UiStateProcessor class constructor.
        /// </summary>
        /// <param name="model">Link to Bootstrapper model.</param>
        public UiStateProcessor(Model model)
        {
            InitializeTransitions(model);
        }

        /// <summary>
        /// Every page's transitions are registered here at construction; conditions capture model
        /// and are evaluated lazily at each Process call, not now.
        /// </summary>
        private void InitializeTransitions(Model model)
        {
            InitDetectPage(model);
            InitReadyToInstallPage(model);
            InitPlanPage(model);
            InitApplyPage(model);
            InitNullPage(model);
            initMaintenancePage(model);
            initRepairPage(model);
            initUninstallPage(model);
            InitErrorPage(model);
            InitSuccessPage();
        }

        private void InitSuccessPage()
        {
            AddTransition(typeof(UI.SuccessPage), PageExit.Next, (Type) null);
        }

        private void InitErrorPage(Model model)
        {
            // In interactive mode Next keeps the user on the error page; in silent mode the
            // condition fails and the null fallback exits, so an unattended run does not stall on
            // the page.
            AddTransition(typeof(UI.ErrorPage), PageExit.Next, new[]{
                new Tuple<Type, Func<bool>>(typeof(UI.ErrorPage), () => !model.IsSilentMode),
                new Tuple<Type, Func<bool>>((Type) null, null), // null is an Exit from a page
            });
            AddTransition(typeof(UI.ErrorPage), PageExit.Cancel, (Type) null);
        }

        private void initMaintenancePage(Model model)
        {
            AddTransition(typeof(UI.MaintenancePage), PageExit.Uninstall, new[]{
                new Tuple<Type, Func<bool>>(typeof(UI.UninstallPage), null)
            });
            AddTransition(typeof(UI.MaintenancePage), PageExit.Repair, new[]{
                new Tuple<Type, Func<bool>>(typeof(UI.RepairPage), null)
            });
            AddTransition(typeof(UI.MaintenancePage), PageExit.Cancel, (Type) null); // Exit is null because Cancel closes application
        }
        private void initUninstallPage(Model model)
        {
            AddTransition(typeof(UI.UninstallPage), PageExit.Back, new[]{
                new Tuple<Type, Func<bool>>(typeof(UI.MaintenancePage), null)
            });
            AddTransition(typeof(UI.UninstallPage), PageExit.Next, typeof(UI.PlanPage));
            AddTransition(typeof(UI.UninstallPage), PageExit.Cancel, (Type) null);
        }

        private void initRepairPage(Model model)
        {
            AddTransition(typeof(UI.RepairPage), PageExit.Next, new[]{
                new Tuple<Type, Func<bool>>(typeof(UI.PlanPage), null)
            });
            AddTransition(typeof(UI.RepairPage), PageExit.Cancel, (Type) null); // Exit is null because Cancel closes application
        }

        private void InitApplyPage(Model model)
        {
            // Errors are checked first so a failed apply never reaches the success page.
            AddTransition(typeof(UI.ApplyPage), PageExit.Next, new[]{
                new Tuple<Type, Func<bool>>(typeof(UI.ErrorPage), () => model.HasErrors),
                new Tuple<Type, Func<bool>>(typeof(UI.SuccessPage), null),
            });
            AddTransition(typeof(UI.ApplyPage), PageExit.Cancel, (Type) null);
        }

        private void InitPlanPage(Model model)
        {
            AddTransition(typeof(UI.PlanPage), PageExit.Next, new[]{
                // On error, Errors are displayed
                new Tuple<Type, Func<bool>>(typeof(UI.ErrorPage), () => model.HasErrors),
                new Tuple<Type, Func<bool>>(typeof(UI.ErrorPage), () => model.HasErrors),
                new Tuple<Type, Func<bool>>(typeof(UI.ApplyPage), null),
            });
            AddTransition(typeof(UI.PlanPage), PageExit.Cancel, (Type) null);
        }

        private void InitReadyToInstallPage(Model model)
        {
            AddTransition(typeof(UI.ReadyToInstallPage), PageExit.Next, new[]{
                // On error, Errors are displayed
                new Tuple<Type, Func<bool>>(typeof(UI.ErrorPage), () => model.HasErrors),
                new Tuple<Type, Func<bool>>(typeof(UI.PlanPage), null),
            });   
            AddTransition(typeof(UI.ReadyToInstallPage), PageExit.Cancel, (Type) null);
        }

        private void InitDetectPage(Model model)
        {
            // Order matters: errors beat everything, then an explicit Repair or Uninstall launch
            // action, then an already-installed product goes to maintenance, and only otherwise
            // the install path.
            AddTransition(typeof(DetectPage), PageExit.Next, new[]{
                // On error, Errors are displayed
                new Tuple<Type, Func<bool>>(typeof(ErrorPage), () => model.HasErrors),

                // Repair or Uninstall page depending on the requested action.
                new Tuple<Type, Func<bool>>(typeof(RepairPage), () => model.InstallAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair),
                new Tuple<Type, Func<bool>>(typeof(UninstallPage), () => model.InstallAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall),
                // Product is already installed.
                new Tuple<Type, Func<bool>>(typeof(MaintenancePage), () => model.IsProductInstalled),
                // otherwise (not installed) to Ready page.
                new Tuple<Type, Func<bool>>(typeof(ReadyToInstallPage), null),
            });
            AddTransition(typeof(DetectPage), PageExit.Cancel, (Type) null);
        } // DetectPage ->

        private void InitNullPage(Model model)
        {
            // The first page is requested with a null current page and Next; errors gathered
            // before any page is shown go straight to the error page.
            AddTransition((Type) null, PageExit.Next, new[]{
                // On error, Errors are displayed
                new Tuple<Type, Func<bool>>(typeof(UI.ErrorPage), () => model.HasErrors),
                new Tuple<Type, Func<bool>>(typeof(UI.DetectPage), null),
            });
        } // null ->
    } // class
} // namespace
