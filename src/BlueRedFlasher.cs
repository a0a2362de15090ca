/*
 * Flashes one or two GameObjects as lights by toggling their active state from a coroutine that
 * starts after Delay seconds. With two objects it alternates bursts of quick blinks; with one it
 * blinks steadily at FlashSpeed.
 */
using System.Collections;
using UnityEngine;

public class BlueRedFlasher : MonoBehaviour
{
    public float FlashSpeed = 1f;
    public GameObject Flasher1;
    public GameObject Flasher2;
    public float Delay;
    // TIMER
    private float timer;
    private int side;
    // INITIAL INTENSITY
    private float defPow1;
    private float defPow2;
    // Start is called before the first frame update
    void Start()
    {
        if (Flasher1 == null && Flasher2 == null)
        {
            // With no flashers set, the component switches itself off and starts no coroutine.
            enabled = false;
            return;
        }
        // With only Flasher2 set, it blinks alone as a lone Flasher1 does.
        if (Flasher1 == null) { Flasher1 = Flasher2; Flasher2 = null; }
        if (Flasher2 != null)
            StartCoroutine(Flashing());
        else
            StartCoroutine(Blinking());
    }
    IEnumerator Flashing()
    {
        yield return new WaitForSeconds(Delay);
        while (true)
        {
            // Flasher2 goes off before Flasher1's burst, so only one side is lit at a time.
            Flasher2.SetActive(false);
            // Each blink is 0.05 s on and 0.05 s off, so one burst lasts 0.3 s and a full cycle of
            // both sides 0.6 s; FlashSpeed is not used in this mode.
            for(int i = 0; i < 3; i++)
            {
                 Flasher1.SetActive(true);
                 yield return new WaitForSeconds(0.05f);
                 Flasher1.SetActive(false);
                 yield return new WaitForSeconds(0.05f);
            }
            Flasher1.SetActive(false);
            for (int i = 0; i < 3; i++)
            {
                Flasher2.SetActive(true);
                yield return new WaitForSeconds(0.05f);
                Flasher2.SetActive(false);
                yield return new WaitForSeconds(0.05f);
            }
        }
    }
    IEnumerator Blinking()
    {
        yield return new WaitForSeconds(Delay);
        while (true)
        {
            Flasher1.SetActive(true);
            // FlashSpeed sets both the on and the off time, so the default of 1 gives a two-second
            // period.
            yield return new WaitForSeconds(FlashSpeed);
            Flasher1.SetActive(false);
            yield return new WaitForSeconds(FlashSpeed);
        }
    }

    // Update is called once per frame
    void Update()
    {
       
    }
}
