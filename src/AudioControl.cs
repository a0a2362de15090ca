/*
 * Fades an audio source between a full, open sound and a quiet, muffled one, depending on whether
 * the player's room matches the room this object sits in. Update waits for Globals.playing, looks
 * up the object's room once through Placement.CheckInRoom and starts playback. It then watches
 * Placement.inRoom and restarts the ChangeAudio coroutine on each change. The coroutine moves the
 * shared lerp value toward 1 or 0 and derives both volume and low-pass cutoff from it, so a new
 * fade continues from wherever the previous one stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioControl : MonoBehaviour {
    sp_ctrl ctrl;
    AudioSource au;
    AudioLowPassFilter lp;

    [SerializeField] float vol = 1.0f;
    [SerializeField] float low = 9000f;

    /// <summary>
    /// -1 forces one fade on the first playing frame even if the player's room has not changed.
    /// </summary>
    float lerp = -1f;
    /// <summary>
    /// -2 marks the room as not yet looked up.
    /// </summary>
    int roomID = -2;
    int playerInRoom = -1;
    Coroutine co;

    // Start is called before the first frame update
    void Start(){
        ctrl = sp_ctrl.CTRL;
        au = GetComponent<AudioSource>();
        lp = GetComponent<AudioLowPassFilter>();
    
        if(name == "AudioTest_Music"){
            // The integer overload of Random.Range excludes the maximum, so playback starts
            // somewhere from 0 to 209 seconds in.
            au.time = Random.Range(0, 210);
        }
    }

    // Update is called once per frame
    void Update(){
        if(!Globals.playing) return;
        
        // Check in room if not checked
        if(roomID == -2){
            roomID = Placement.CheckInRoom(transform.position, -1);
            au.Play();
        }

        // If player has changed room
        if(playerInRoom != Placement.inRoom || lerp == -1f){
            playerInRoom = Placement.inRoom;
            if(lerp == -1f) lerp = 0.01f;


            // Stopping the running fade first keeps two coroutines from writing lerp at once.
            if(co != null) StopCoroutine(co);
            co = StartCoroutine(ChangeAudio(Placement.inRoom == roomID));
        }
    }
    
    // If Same; 1 or 0.9
    private void SetAudio(bool same){
        au.volume = same ? 1f : 0.9f;
        lp.enabled = !same;
    }

    IEnumerator ChangeAudio(bool same){
        if(same) {
            while(lerp < 1f){
                // At 2 per second a full fade takes about half a second; at lerp 0.5 the cutoff is
                // 6400 Hz.
                lerp += Time.deltaTime * 2f;
                if(lerp > 1f) lerp = 1f;

                // Set Params
                au.volume = Mathf.Lerp(playerInRoom == -1 ? 0.3f : 0.1f, 1f, lerp);
                lp.cutoffFrequency = Mathf.Lerp(800f, 12000f, lerp);
                
                // Next
                yield return null;
            }
            lerp = 0.99f;
        } else {
            // When Placement.inRoom is -1 the sound drops to silence at once instead of fading.
            if(playerInRoom == -1){
                au.volume = 0f;
                lerp = 0.01f;
                yield break;
            }
            while(lerp > 0f){
                lerp -= Time.deltaTime * 2f;
                if(lerp < 0f) lerp = 0f;

                // Set Params
                au.volume = Mathf.Lerp(playerInRoom == -1 ? 0.3f : 0.1f, 1f, lerp);
                lp.cutoffFrequency = Mathf.Lerp(800f, 12000f, lerp);

                // Next
                yield return null;
            }
            lerp = 0.01f;
        }

        co = null;
    }
}
