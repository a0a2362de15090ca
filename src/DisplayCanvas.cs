/*
 * A world-space progress display that copies the main camera's rotation, shows a fill amount,
 * fades in when updated and out afterwards, and grows a "done" child when progress hits zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayCanvas : MonoBehaviour
{
    public CanvasGroup cg;
    public Image img;
    float timer, alpha;

    void Start()
    {
        UnityEngine.Animations.ConstraintSource cs = new UnityEngine.Animations.ConstraintSource();
        cs.sourceTransform = Camera.main.transform;
        UnityEngine.Animations.RotationConstraint rt = cg.GetComponent<UnityEngine.Animations.RotationConstraint>();
        if(rt)
        {
            cs.weight = 1;
            rt.AddSource(cs);
        }
        else
        {
            Debug.LogError("'" + this.name + "' RotationConstraint missing!");
        }
    }

    float doneSize = -1;
    Transform done;

    /// <summary>
    /// A value of zero or less keeps the display up for 2 s and starts the done child growing;
    /// other values keep it up for 0.5 s.
    /// </summary>
    public void Change(float percentage)
    {
        img.fillAmount = percentage;
        if(percentage <= 0)
        {
            done = cg.transform.Find("done");
            if(done != null)
            {
                doneSize = 0;
                done.gameObject.SetActive(true);
            }
            timer = 2;
        }
        else
        {
            timer = 0.5f;
        }
    }

    /// <summary>
    /// Alpha moves 1 per second toward 1 while timer runs, then back toward 0. The done child's x
    /// and y scale grow from 0.005 to 0.02 over 0.5 s.
    /// </summary>
    void Update()
    {
        if(timer > 0)
        {
            timer -= Time.deltaTime;
            if(alpha < 1)
            {
                alpha += Time.deltaTime;
                if(alpha > 1) alpha = 1;
                cg.alpha = alpha;
            }
        }
        else
        {
            if(alpha > 0)
            {
                alpha -= Time.deltaTime;
                if(alpha < 0) alpha = 0;
                cg.alpha = alpha;
            }
        }
        if(doneSize > -1 && doneSize < 1)
        {
            doneSize += Time.deltaTime * 2;
            Vector3 lt = new Vector3(1, 1, 1);
            lt.x = Mathf.Lerp(0.005f, 0.02f, doneSize);
            lt.y = Mathf.Lerp(0.005f, 0.02f, doneSize);
            done.localScale = lt;
        }
    }
}
