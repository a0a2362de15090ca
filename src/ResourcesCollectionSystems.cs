/*
 * Serializable data classes hold an item's dock, air, material and energy values, its resource
 * yield, battery charge and named contents, editable in the Unity inspector. Microstone launches
 * itself when it spawns and damages any buildable it strikes, then destroys itself. MineralSpawner
 * keeps a countdown timer.
 */
using UnityEngine;

[System.Serializable]
public class ItemProperties
{
	public int InDock = 0;
	public int AirPressure;
	public int MaxAirPressure;
	public int Materials;
	public int MaxMaterials;
	public int Energy;
	public GameObject DockableIn;
}

[System.Serializable]
public class Item_Resource
{
	public bool IsResource;
	public float hp = 100f;
	public float maxhp = 100f;
	public float gain;
	public float maxGain = 1f;
	public GameObject drop;
}

[System.Serializable]
public class Item_Battery
{
	public bool HaveBattery;
	public float energy = 100f;
	public float maxenergy = 100f;
	public float drain;
}

[System.Serializable]
public class Item_Content
{
	public string ContentName = "";
	public float amount;
	public float gain;
	public float drain;
}
public class Microstone : MonoBehaviour
{
	private void Start()
	{
		// Float Random.Range returns a value between the two bounds, so each horizontal speed
		// falls between -6 and -3, and vertical speed is zero.
		GetComponent<Rigidbody>().velocity = new Vector3(Random.Range(-3f, -6f), 0, Random.Range(-3f, -6f));
		// Int Random.Range excludes its upper bound, so the spin amount is a whole number from
		// -360 to 359.
		GetComponent<Rigidbody>().AddTorque(transform.up * Random.Range(-360, 360));
	}

	private void Update()
	{
	}

	// A stone that hits a buildable damages it where it struck, and is gone.
	void OnCollisionEnter(Collision collision)
	{
		// The parent search means a hit on any child collider counts against its owning buildable.
		if (sp_ctrl.FindParentBuildable(collision.transform, out Buildable bb))
		{
			bb.HitDamage(collision.GetContact(0));
			Destroy(gameObject);
		}
	}
}
public class MineralSpawner : MonoBehaviour
{
	public float timer;
	private void Start()
	{
        // When the timer is positive, one frame's time is subtracted and nothing spawns.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            return;
        }
		// Int Random.Range gives a whole-number timer from 15 to 29.
		timer = Random.Range(15, 30);
		CreateAsteroid();
	}
	private void CreateAsteroid()
	{		
	}

	private void Update()
	{

	}
}
