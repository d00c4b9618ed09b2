using System;
using System.Collections;
using System.Linq;
using System.Reflection;

using Siemens.Welrator.Hmi.Utah.Device;
using Siemens.Welrator.Hmi.Utah.Framework;
using Siemens.Welrator.Hmi.Utah.Common.Base;

namespace Siemens.Welrator.Hmi.Utah.Dynamics
{
    /// <summary>
    /// Provide utilties utilized by all device nodes during project opening.
    /// </summary>
    public class DeviceAdjustService
    {
        #region Constructors
        
        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceAdjustService()
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Adjusts AnimationRepertory.
        /// </summary>
        /// <param name="animationRepertory">Animation repertory to be adjusted</param>
        /// <param name="deviceTypeInfo">Type of device to which this animation repertory belongs to.</param>
        /// <param name="deviceProxyService">Service used to look up the device proxies.</param>
        /// <returns>The adjusted AnimationRepertory.</returns>
        public AnimationRepertory AdjustAnimationRepertoryList(AnimationRepertory animationRepertory, Type deviceTypeInfo, IDeviceProxyService deviceProxyService)
        {
            // The count is read once, so the loop covers only the descriptions present on entry;
            // each one is cast to AnimationDescription and updated in place.
            int animationCount =  animationRepertory.AnimationDescriptions.Count;
            for(int i = 0 ; i < animationCount; i++)
            {
                AnimationDescription animationDescription = animationRepertory.AnimationDescriptions[i] as AnimationDescription;
                // Availability depends only on whether a proxy exists for this animation's
                // assembly type on the given device type; it is set before any group work and
                // whatever the service lookup below returns.
                bool isProxyExists = deviceProxyService.CheckProxyExists(animationDescription.AssemblyType, deviceTypeInfo);
                animationDescription.AvailableOnActualDevice = isProxyExists;
                
                // Group syncing runs only when the application context provides an
                // IDeviceTypeService; without it, only the availability flag is updated.
                var deviceTypeService = ((IServiceProvider)UtahApplication.ManagerContext).GetService(typeof(IDeviceTypeService)) as IDeviceTypeService;
                if (deviceTypeService != null)
                {
                    // The proxy type name comes from the full animation name with dots turned into
                    // underscores, e.g. "Foo.Bar" gives
                    // "Siemens.Welrator.Hmi.Utah.Device.DeviceProxy_Foo_Bar". It is looked up in
                    // the assembly of the device's dynamic proxy type, and a missing type leaves
                    // the groups untouched.
                    Type deviceProxyType = deviceProxyService.GetDeviceProxyType(TypeResolver.Dynamic, deviceTypeInfo).Assembly.GetType("Siemens.Welrator.Hmi.Utah.Device.DeviceProxy_" + animationDescription.FullAnimationName.Replace('.', '_'));
                    if (deviceProxyType != null)
                    {                        
                        string[] associatedAnimationGroup = (deviceProxyType.GetCustomAttribute<DynamicDescriptionAttribute>()).AssociatedAnimationGroup;
                        if (associatedAnimationGroup != null)
                        {
                            // Adds the animation to each group its proxy declares, skipping groups
                            // that already list it so no name appears twice.
                            foreach (string groupName in associatedAnimationGroup)
                            {
                                ArrayList animationNameList = animationRepertory.AnimationGroups[groupName] as ArrayList;
                                if (animationNameList.Contains(animationDescription.FullAnimationName) == false)
                                    animationNameList.Add(animationDescription.FullAnimationName);
                            }
                            // clear out any old animations from the list
                            foreach (DictionaryEntry pair in animationRepertory.AnimationGroups)
                            {
                                // This second pass removes the animation from every group that is
                                // not in the declared list. A group that does not contain the name
                                // keeps an empty key, and Remove then does nothing.
                                ArrayList animationList = pair.Value as ArrayList;
                                string groupName = string.Empty;
                                if (animationList.Contains(animationDescription.FullAnimationName))
                                {
                                    groupName = pair.Key.ToString();
                                }
                                if (associatedAnimationGroup == null || !associatedAnimationGroup.Contains(groupName))
                                    animationList.Remove(animationDescription.FullAnimationName);
                            }
                        }
                    }
                }
            }
            // The same instance that was passed in is returned, changed in place.
            return animationRepertory;
        }

        #endregion Methods
    }
}
