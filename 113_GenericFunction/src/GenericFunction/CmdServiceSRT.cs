/*
 * Defines a registry tree subclass whose constructor ignores its storage argument and whose
 * ShowMenuItem override does nothing. Also defines a class attribute holding a storage name, which
 * ConnectWindow reads from an object's runtime type.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Subclass of ActionSettingsRegistryTree that ignores value changes
    /// </summary>
	public class CommandServiceRegistryTree : ActionSettingsRegistryTree
	{
        public CommandServiceRegistryTree(DeploymentTokenRegistryTree storage)
		{
		}

        public override void ShowMenuItem(PRIRORA.NetworkTypes.ValueEventArgs e)
        {

        }

	}

    /// <summary>
    /// Attribute that names the storage used by a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
    public class ServerLayoutRegistryTree : Attribute
    {
        public ServerLayoutRegistryTree(string storage)
        {
          Storage = storage;
        }

        public string Storage
        {
          get;
          set;
        }



        /// <summary>
        /// Returns defaultStorage unless exactly one ServerLayoutRegistryTree attribute, inherited
        /// ones included, is found on target's type. A null target throws NullReferenceException
        /// from GetType.
        /// </summary>
        public static string ConnectWindow(Object target, string defaultStorage)
        {
          object[] attrs = target.GetType().GetCustomAttributes(typeof(ServerLayoutRegistryTree), true);
          if (attrs.Length != 1)
            return defaultStorage;
          else
            return ((ServerLayoutRegistryTree)attrs[0]).Storage;
        }
    }
}
