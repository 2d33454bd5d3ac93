// Part of the engine stand-in: the PlayableDirector that plays a timeline. Its time runs while it
// plays and holds at its duration; a host may give it one track that moves a Transform.
using System;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        bool playing;
        Transform trackTarget;
        Vector3 trackFrom;
        Vector3 trackTo;
        double evaluated = -1;

        public double time { get; set; }

        /// <summary>
        /// The timeline's length, scene data set by the host.
        /// </summary>
        public double duration { get; set; }

        public void Play() => playing = true;
        public void Pause() => playing = false;

        public void Stop()
        {
            playing = false;
            time = 0;
        }

        /// <summary>
        /// Host: while playing, target moves from one position to the other over the duration.
        /// </summary>
        public void SetTrack(Transform target, Vector3 from, Vector3 to)
        {
            trackTarget = target;
            trackFrom = from;
            trackTo = to;
        }

        /// <summary>
        /// Advances time by the frame while playing, and applies the track when time has moved.
        /// </summary>
        internal override void EngineUpdate()
        {
            if (!playing)
                return;
            if (time < duration)
                time = Math.Min(time + Time.deltaTime, duration);
            if (trackTarget != null && time != evaluated)
            {
                evaluated = time;
                trackTarget.position = Vector3.Lerp(trackFrom, trackTo, duration > 0 ? (float)(time / duration) : 1);
            }
        }
    }
}
