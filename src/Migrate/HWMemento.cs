/*
 * Holds the read-only state of one hardware object for migration: its name, device name, module
 * position, property tree and a keyed inventory of extra values. The constructor fixes all values,
 * and getters expose them. The inventory can be looked up by key or enumerated as key/value pairs.
 */
using System.Collections.Generic;
using System.Collections;
using torneTec.HostCoreServer.HWSystem.Frame;

namespace torneTec.HostCoreServer.HWSystem.Serialization.Migrate;
/// <summary>
/// Class used to deserialize a hardware object state
/// </summary>
internal struct HWMemento : IHWMemento, IEnumerable<KeyValuePair<string, object>>
{
	private readonly string deviceName;
	private readonly string name;
	private readonly ModulePosition position;
	private readonly INode properties;
	private readonly IDictionary<string, object> inventory;

	internal HWMemento(string name, string deviceName, ModulePosition position, INode properties, IDictionary<string, object> inventory)
	{
		this.name = name;
		this.deviceName = deviceName;
		this.position = position;
		this.properties = properties;
		this.inventory = inventory;
		// A null inventory is replaced by an empty dictionary, so lookup and enumeration work for
		// objects built through this constructor.
		if (this.inventory == null)
		{
			this.inventory = new Dictionary<string, object>();
		}
	}

	#region IHWMemento Members

	#region IDeviceMemento Members

	public string DeviceName
	{
		get
		{
			return deviceName;
		}
	}

	#endregion

	#region IHWObjectMemento Members


	public ModulePosition ModulePosition
	{
		get
		{
			return position;
		}
	}


	public string Name
	{
		get
		{
			return name;
		}
	}


	public INode Properties
	{
		get
		{
			return properties;
		}
	}

	#endregion

	public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
	{
		return inventory.GetEnumerator();
	}

	public object GetInventory(string name)
	{
		object obj = null;
		// A struct created with default skips the constructor, so inventory can still be null
		// here; in that case null is returned, the same as for a missing key.
		if (inventory != null)
		{
			inventory.TryGetValue(name, out obj);
		}
		return obj;
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return inventory.GetEnumerator();
	}

	#endregion			
}
