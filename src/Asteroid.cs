using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Asteroid : MonoBehaviour
{
    // data
    public int ID;
    public GameObject surface;
    private Vector3 center = Vector3.zero;
    private Vector3 sMin = Vector3.zero;
    private Vector3 sMax = Vector3.zero;
    public Vector3 Movement = Vector3.zero;

    // Start is called before the first frame update
    void Start()
    {
        if (surface != null)
        {
            center = surface.GetComponent<MeshRenderer>().bounds.center;
            sMin = surface.GetComponent<MeshRenderer>().bounds.min;
            sMax = surface.GetComponent<MeshRenderer>().bounds.max;
        }
        else
        {
            Debug.LogError("No surface selected!");
        }
    }

    // creates a debug object at position 
    void DebugBox(Vector3 pos)
    {
        GameObject db = GameObject.CreatePrimitive(PrimitiveType.Cube);
        db.name = "debug";
        db.transform.localScale = Vector3.one * 0.2f;
        db.transform.position = pos;
        // Disabled so the marker cube takes no part in collisions or casts.
        db.GetComponent<BoxCollider>().enabled = false;
    }

    // returns a savestring
    public string Save()
    {
        return "#Asteroid"
            + ";id:" + ID
            + ";pos:" + sp_ctrl.Vector3ToString(this.transform.position)
            + ";ang:" + Mathf.Floor(this.transform.eulerAngles.y)
            + ";size:" + sp_ctrl.Vector3ToString(this.transform.localScale)
            + ";movement:" + sp_ctrl.Vector3ToString(Movement);
    }

    // loads data from save file
    public void Load(string data)
    {
        // default name
        this.name = "Asteroid";

        // read data
        string[] lst = data.Split(";");
        for (int a = 0; a < lst.Length; a++)
        {
            if (lst[a].StartsWith("id:"))
            {
                // On a failed parse ID becomes 0.
                int.TryParse(lst[a].Substring(3), out ID);
            }
            else if (lst[a].StartsWith("pos:"))
            {
                this.transform.position = sp_ctrl.StringToVector3(lst[a].Substring(4));
            }
            else if (lst[a].StartsWith("ang:"))
            {
                // Save writes a floored yaw so that it parses as an int. int.Parse throws on
                // anything else, unlike the TryParse used for id.
                this.transform.eulerAngles = new Vector3(0, int.Parse(lst[a].Substring(4)), 0);
            }
            else if (lst[a].StartsWith("size:"))
            {
                this.transform.localScale = sp_ctrl.StringToVector3(lst[a].Substring(5));
            }
            else if (lst[a].StartsWith("movement:"))
            {
                Movement = sp_ctrl.StringToVector3(lst[a].Substring(9));
            }
        }
    }

    // shows arrow which points to this asteroid
    IEnumerator ShowDirectionArrow()
    {
        GameObject p = GameObject.Find("Player").gameObject;
        GameObject arrow = this.transform.Find("arrow").gameObject;
        CanvasGroup cg = arrow.GetComponent<CanvasGroup>();

        float delay = 10f;
        float alpha = 0;
        while (true)
        {
            delay -= Time.deltaTime;
            // Fades in over about 1 second, holds until 10 seconds have passed, then fades out
            // over about 1 second and ends the coroutine.
            if (delay > 0 && alpha < 1)
            {
                alpha += Time.deltaTime;
                cg.alpha = alpha;
            }
            else if (delay <= 0 && alpha > 0)
            {
                alpha -= Time.deltaTime;
                cg.alpha = alpha;
                if(alpha <= 0)
                {
                    break;
                }
            }

            // Swings between 1.8 and 2.2 units from the player, about once per second. Real time
            // keeps it moving regardless of time scale.
            float jostle = Mathf.Sin(Time.realtimeSinceStartup * 6) * 0.2f + 2f;
            Vector3 upos = p.transform.position + (this.transform.position - p.transform.position).normalized * jostle;
            upos.y = 3;
            arrow.transform.position = upos;
            arrow.transform.LookAt(this.transform.position);
            yield return null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // move asteroids
        if (Movement != Vector3.zero)
        {
            // Translate works in local space by default, so the loaded yaw turns the drift
            // direction.
            this.transform.Translate(Movement * Time.deltaTime);
        }

        // destroy asteroids
        if (Mathf.Abs(this.transform.position.x) > 30 || Mathf.Abs(this.transform.position.z) > 30)
        {
            GameObject lst = this.transform.Find("lst").gameObject;
            {
                // Destroy is deferred to the end of the frame, so childCount and the child indices
                // stay stable while this loop runs.
                for (int a = 0; a < lst.transform.childCount; a++)
                {
                    GameObject ole = lst.transform.GetChild(a).gameObject;
                    sp_ctrl.Global_Objects.Remove(ole);
                    Destroy(ole);
                }
            }
            // Drop the global reference before destroying so the list holds no destroyed object.
            sp_ctrl.Global_Asteroids.Remove(this.gameObject);
            Destroy(this.gameObject);
        }
    }

    // spawns minerals on an asteroid
    public void CreateMinerals(int total)
    {
        // current object
        GameObject oob;

        // assets for crystals
        float crystal_dist = 3.5f;
        float mineral_dist = 1.0f;
        // Hits whose world height is 0.3 or more are discarded.
        float depth = 0.3f;

        // max amount of attempts
        int maxProbes = 32;

        // raycast variables
        float raycastDistance = 20;
        Vector3 startPoint;

        // draw positions
        List<Vector3> allPos = new List<Vector3>(0);

        // create a ray and probe mineral spawn points
        for (int a = 0; a < maxProbes; a++)
        {
            // set a start position for the next ray which is facing down
            startPoint = this.gameObject.transform.position + new Vector3(Random.Range(-crystal_dist, crystal_dist), 15f, Random.Range(-crystal_dist, crystal_dist));
            Ray ray = new Ray(startPoint, new Vector3(0, -1, 0));

            // get hit position
            RaycastHit hit;
            int mask = 1 << 9; // only check mask 9
            // Only colliders on layer 9 count. The 0.2-radius sphere starts 15 units above the
            // asteroid and travels 20, so hits at heights from -5 to 15 are possible.
            if (Physics.SphereCast(ray, 0.2f, out hit, raycastDistance, mask))
            {
                // ensure the asteroid is not higher than "depth"
                if (hit.point.y < depth)
                {
                    // ensure there is no other point in "mineral_dist"-range
                    bool keep = true;
                    // keep stays true only when no earlier point lies within mineral_dist.
                    for (int c = 0; c < allPos.Count; c++)
                    {
                        if (Vector3.Distance(hit.point, allPos[c]) < mineral_dist)
                        {
                            // too close, abort
                            keep = false;
                            break;
                        }
                    }

                    if (keep)
                    {
                        // add range for hit point
                        allPos.Add(hit.point);
                    }
                }
            }
        }

        // in case we are not able to spawn "total" crystals
        if (total > allPos.Count)
        { total = allPos.Count; }

        // set "total" crystals / minerals
        for (int a = 0; a < total; a++)
        {
            // get a random position out of the allPos list
            int index = Random.Range(0, allPos.Count);

            // choose a resource chance
            int resource = Random.Range(0, 50);
            // resource is 0–49, so green has a 1 in 50 chance (2%), rare 9 in 50 (18%) and plain
            // crystal 40 in 50 (80%).
            if (resource == 0)
            {
                oob = Instantiate(Resources.Load("Crystal_green")) as GameObject;
            } else if (resource > 0 && resource < 10)
            {
                oob = Instantiate(Resources.Load("Crystal_rare")) as GameObject;
            }
            else
            {
                oob = Instantiate(Resources.Load("Crystal")) as GameObject;
            }
            // Keeps the name equal to the resource name.
            oob.name = oob.name.Replace("(Clone)", "");
            oob.transform.SetParent(this.gameObject.transform.Find("lst"));
            // Each used point is removed at the end of this iteration, so no two crystals share a
            // point. Clamping total to allPos.Count keeps index in range until the loop ends.
            oob.transform.position = allPos[index];
            oob.transform.eulerAngles = new Vector3(0, Random.Range(0, 360), 0);

            // type meta
            oob.GetComponent<ItemType>().parentID = "Asteroid_"+ID;

            // enlist a new global object
            sp_ctrl.Global_Objects.Add(oob);

            // crystals are to be activated, disabled crystals are to be collected
            oob = oob.transform.Find("rock").gameObject;
            oob.SetActive(true);

            // randomize y position
            Vector3 pos = oob.transform.localPosition;
            pos.y = Random.Range(-0.1f, 0.1f);
            oob.transform.localPosition = pos;

            // remove
            allPos.RemoveAt(index);
        }

        // start coroutine
        StartCoroutine(ShowDirectionArrow());
    }

}
