using System;
using System.ComponentModel;
using Siemens.Welrator.Hmi.Utah.Framework;
using System.Collections;
using System.Windows.Forms;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
	/// <summary>
	/// DynamicObject: The object representing the dynamic of  differnt types
    /// Implements IDynamicObject.
	/// </summary>

    public class DynamicObject : IDynamicObject
    {
        #region Variables
        /// <summary>
        /// Set once in the constructor; all properties are read-only views of these fields.
        /// </summary>
        protected CategoryType category;
        protected string name = "";
        protected AnimationView animationView;
        protected System.Type instanceType;
        protected string animationDescriptionID = "";

        /// <summary>
        /// Stores all animationViewElements that should be animated Simultaneously.
        /// </summary>
        public ArrayList allAnimationViewElements;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor. Create an new instance of DynamicObject with given params.
        /// Initializes allAnimationViewElements.
        /// </summary>
        /// <param name="animationView">AnimationView element</param>
        /// <param name="name">Name of DynamicObject</param>
        /// <param name="userControlType">Type of user control</param>
        /// <param name="catType">Type of category</param>
        /// <param name="animationDescriptionID">Type of animationDescriptionID</param>
        public DynamicObject(AnimationView animationView, string name, System.Type userControlType, CategoryType catType, string animationDescriptionID)
		{
            // Arguments are stored as given, with no null checks, so nulls surface later in the
            // property getters.
            this.animationView = animationView;
            this.name = name;
            this.instanceType = userControlType;
            this.category = catType;
            this.animationDescriptionID = animationDescriptionID;
            // Starts empty; the constructor's view is not added, so callers add every view to
            // animate, including this one.
            allAnimationViewElements = new ArrayList();
        }
		#endregion

        #region Methods
        /// <summary>
        /// Empty Method which only implements the Dispose funktion from the Interface IDynamicObject.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

		#region Properties
        #region public

        /// <summary>
        /// Property Category of the Interface IDynamicObject
        /// </summary>
        public CategoryType Category
        {
            get
            {
                return category;
            }
        }
        /// <summary>
        /// Property Name of the Interface IDynamicObject
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// Property InternalName of the Interface IDynamicObject
        /// </summary>
        public string InternalName
        {
            get
            {
                // Animation objects are identified by the runtime type name of their view, and
                // other categories by their display name. A null view would throw here for
                // animation objects.
                if (category == CategoryType.AnimationObject)
                    return AnimationViewElement.GetType().ToString();
                else
                    return Name;
            }
        }
        /// <summary>
        /// Property InstanceType of the Interface IDynamicObject
        /// </summary>
        public System.Type InstanceType
        {
            get
            {
                return instanceType;
            }
        }
        /// <summary>
        /// Property AnimationViewElement of the Interface IDynamicObject
        /// </summary>
        public IAnimationView AnimationViewElement
        {
            get
            {
                // Returns the same object as CompleteAnimationView, exposed through the interface
                // type.
                return animationView;
            }
        }
        /// <summary>
        /// Property CompleteAnimationView of the Interface IDynamicObject
        /// </summary>
        public AnimationView CompleteAnimationView
        {
            get
            {
                return animationView;
            }
        }
        /// <summary>
        /// Property State the normal or grayed out state in the GUI
        /// </summary>
        public DynamicState State
        {
            get
            {
                // With no view or no attached hmiDynamic, the GUI state cannot be decided and is
                // reported as unknown.
                if (animationView == null)
                {
                    return DynamicState.UnknownState;
                }
                if (animationView.hmiDynamic == null)
                {
                    return DynamicState.UnknownState;
                }
                else
                {
                    // A false dynamic state is always shown as unhooked, without checking
                    // projection.
                    if (animationView.DynamicStateAsBool == false)
                        return DynamicState.Unhookt;
                    else
                    {
                        // When the state is true, it counts as hooked only if the view also
                        // reports the animation as projected; otherwise it falls back to unhooked.
                        if (animationView.IsAnimationProjected(animationView.DynamicStateAsBool))
                            return DynamicState.Hookt;
                        return DynamicState.Unhookt;
                    }
                }
            }
        }

        /// <summary>
        /// Property animationDescriptionID of the Interface IDynamicObject
        /// </summary>
        public string AnimationDescriptionID
        {
            get
            {
                return animationDescriptionID;
            }
        }

        /// <summary>
        /// Gets allAnimationViewElements
        /// </summary>
        public ArrayList AllAnimationViewElements
        {
            get
            {
                // Returns the live list, not a copy; changes made by callers affect this object.
                return allAnimationViewElements;
            }
        }

        #endregion

        #region Element handling

        /// <summary>
        /// Adds an animation view element.
        /// </summary>
        /// <param name="animationView">AnimationView element</param>
        public void AddAnimationViewElement(AnimationView animationView)
        {
            // The field is public and can be set to null from outside, so it is recreated before
            // adding. Duplicates and null views are accepted as given.
            if (allAnimationViewElements == null)
                allAnimationViewElements = new ArrayList();

            // Add all passed animation view extensions 
            this.allAnimationViewElements.Add(animationView);
        }

        #endregion

        #endregion
    }
}
