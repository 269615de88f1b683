/*
 * Builds and tracks a tri-state checkbox tree of installable features for a WPF tree view. SetTree
 * builds a fixed tree for one of two package ids, links each child to its parent, then gives every
 * leaf its default check value, and the parents' states follow from their children. Checking a
 * node pushes a definite value down to all its descendants and makes each ancestor recompute its
 * state as true, false or null for mixed. GetTree flattens one root's leaves into a
 * name-to-checked map held in a shared static dictionary.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Collections.Generic;

namespace Bentley.Installer.AutoPlant.UX
    {
    public class TreeViewModel : PropertyNotifyBase
        {
        /// <summary>
        /// Private, so nodes come only from SetTree; defaultState is the leaf's starting check
        /// value and is not applied here but later by SetCheckBoxState.
        /// </summary>
        private TreeViewModel(string name, bool defaultState, bool isEnabled)
            {
            this.Name = name;
            this.Children = new List<TreeViewModel>();
            DefaultState = defaultState;
            IsEnabled = isEnabled;
            }

        private bool DefaultState;
        /// <summary>
        /// Set by Initialize; without it a child's change would never reach its parent's state.
        /// </summary>
        private TreeViewModel _parent;
        /// <summary>
        /// Shared by all instances and replaced by a new dictionary on each GetTree call;
        /// PopulateChangedElements fills whichever instance is current.
        /// </summary>
        public static Dictionary<string, bool> selected;
        public string Name { get; private set; }
        public List<TreeViewModel> Children { get; private set; }
        public bool IsInitiallySelected { get; private set; }
        /// <summary>
        /// Starts unchecked; null means the children disagree.
        /// </summary>
        private bool? _isChecked = false;
        private bool _isEnabled = true;

        /// <summary>
        /// Gets/sets the state of the associated UI toggle (ex. CheckBox).
        /// The return value is calculated based on the check state of all
        /// child TreeViewItems.  Setting this property to true or false
        /// will set all children to the same check state, and setting it 
        /// to any value will cause the parent to verify its check state.
        /// </summary>
        public bool? IsChecked
            {
            get { return _isChecked; }
            set { this.SetIsChecked(value, true, true); }
            }

        public bool IsEnabled
            {
            get { return _isEnabled; }
            set
            {
            if (_isEnabled != value)
                {
                _isEnabled = value;
                }
            }
            }

        void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
            {
            // Returning on an unchanged value ends the back-and-forth between parent and child
            // updates and avoids redundant change notifications.
            if (value == _isChecked)
                return;

            _isChecked = value;

            // A null (mixed) state is not pushed down, so children keep their own values; children
            // are told not to update their parent, so the parent is verified once below instead of
            // once per child.
            if (updateChildren && _isChecked.HasValue)
                this.Children.ForEach(c => c.SetIsChecked(_isChecked, true, false));

            if (updateParent && _parent != null)
                _parent.VerifyCheckedState();

            this.OnPropertyChanged("IsChecked");
            }

        void VerifyCheckedState()
            {
            // Takes the first child's state and drops to null at the first child that differs:
            // children true, true, false give null, while all true gives true. With no children it
            // stays null.
            bool? state = null;
            for (int i = 0; i < this.Children.Count; ++i)
                {
                bool? current = this.Children[i].IsChecked;
                if (i == 0)
                    state = current;
                else if (state != current)
                    {
                    state = null;
                    break;
                    }
                }
            // Recomputing may change this node, so updateParent true carries the result on up to
            // the grandparent.
            this.SetIsChecked(state, false, true);
            }

        void Initialize()
            {
            // Must run before any check state is set, since SetCheckBoxState relies on these
            // _parent links to fill in the parents' states.
            foreach (TreeViewModel child in this.Children)
                {
                child._parent = this;
                child.Initialize();
                }
            }

        public static List<TreeViewModel> SetTree(string topLevelName)
            {
            var tree = new List<TreeViewModel>();
            TreeViewModel root = null;
            // topLevelName is expected to equal one of the two localized package ids; if it
            // matches neither, root stays null and root.Initialize() below throws
            // NullReferenceException.
            if (topLevelName == AutoPlantBA.GetLocalizedString("STR_MODELER_PACKAGEID"))
                {
                root = new TreeViewModel(topLevelName, false, false);
                tree.Add(root);
                root.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_PIPING, true, false));
                root.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_XCHG, true, false));
                root.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_EQUIPMENT, true, false));
                // The only top-level feature here that starts unchecked, so after defaults are
                // applied the root ends up mixed (null) while the modules node, whose children all
                // start true, ends up true.
                root.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_ISOMETRICS, false, true));

  
                var modules = new TreeViewModel(Properties.Resources.STR_FEATURE_MODULES, true, false);
                root.Children.Add(modules);
                root.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_RACEWAYS, true, false));
                root.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_SPECGEN, true, false));

                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_BASE, true, false));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_CABLET, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_CONDUIT, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_DUCTILE, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_HIPURITY, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_HVAC, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_INSTRMNT, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_LINEPIPE, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_PLASTIC, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_TUBING, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_VICTALIC, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_REFG, true, true));
                modules.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_JACKETED, true, true));

                }

            if (topLevelName == AutoPlantBA.GetLocalizedString("STR_SAMPLES_FRAMEWORK_PACKAGEID"))
                {
                root = new TreeViewModel(topLevelName, false, true);
                tree.Add(root);
                var coreFwProjects = new TreeViewModel(Properties.Resources.STR_FEATURE_COREFWPROJECTS, true, true);
                root.Children.Add(coreFwProjects);

                coreFwProjects.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_PROJECTIMPERIAL, true, true));
                coreFwProjects.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_PROJECTMETRIC, true, true));
                coreFwProjects.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_PROJECTMIXEDMETRIC, true, true));

                var fwSampleCfgs = new TreeViewModel(Properties.Resources.STR_FEATURE_FWSAMPLECFGS, true, true);
                root.Children.Add(fwSampleCfgs);

                fwSampleCfgs.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_FWSAMPLECFGIMPERIAL, true, true));
                fwSampleCfgs.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_FWSAMPLECFGMETRIC, true, true));
                fwSampleCfgs.Children.Add(new TreeViewModel(Properties.Resources.STR_FEATURE_FWSAMPLECFGMIXEDMETRIC, true, true));

                // These two are separate top-level items with no children, outside root, so
                // Initialize never reaches them and they have no parent.
                var modeler = new TreeViewModel(Properties.Resources.STR_FEATURE_MODELER, false, true);
                tree.Add(modeler);
                var apimb = new TreeViewModel(Properties.Resources.STR_FEATURE_APIMB, false, true);
                tree.Add(apimb);
                }
            root.Initialize();
            // Only leaves get values directly; a childless top-level item such as tree[1] or
            // tree[2] receives its own DefaultState, which is false for both.
            SetCheckBoxState(tree[0]);
            if (tree.Count > 1)
                SetCheckBoxState(tree[1]);
            if (tree.Count > 2)
                SetCheckBoxState(tree[2]);
            return tree;
            }

        private static void SetCheckBoxState(TreeViewModel root)
            {
            if (root.Children.Count == 0)
                {
                // Goes through the IsChecked setter so the value climbs to the parents through
                // VerifyCheckedState.
                root.IsChecked = root.DefaultState;
                return;
                }
            foreach(var child in root.Children)
                {
                SetCheckBoxState(child);
                }
            }

        /// <summary>
        /// Covers only the given root's subtree; any other top-level item needs its own call, and
        /// each call replaces the shared dictionary.
        /// </summary>
        public static Dictionary<string, bool> GetTree(TreeViewModel root)
            {
            selected = new Dictionary<string, bool>();
            PopulateChangedElements(root);
            return selected;
            }
        private static void PopulateChangedElements(TreeViewModel root)
            {
            if (root.Children.Count == 0)
                {
                // Leaves are expected to hold true or false, as SetCheckBoxState gives them, since
                // a null would make .Value throw; leaf names must be unique because Dictionary.Add
                // throws on a duplicate key.
                selected.Add(root.Name, root.IsChecked.Value);
                return;
                }
            foreach (var child in root.Children)
                {
                PopulateChangedElements(child);
                }
            }
        }
    }
