// Stand-in for the custom avatar animation library (CustomAvatarAnimation, not XNA): plays keyframed clips loaded through the ContentManager.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>From this Time on, the bone with index Bone has the Transform.</summary>
    public class Keyframe
    {
        internal Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone { get; private set; }
        public TimeSpan Time { get; private set; }
        public Matrix Transform { get; private set; }
    }

    /// <summary>A clip as read by ContentManager.Load; see Content.cs for the file format.</summary>
    public class CustomAvatarAnimationData
    {
        internal CustomAvatarAnimationData(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
        }

        public string Name { get; private set; }
        public TimeSpan Length { get; private set; }
        public List<Keyframe> Keyframes { get; private set; }
    }

    public class CustomAvatarAnimationPlayer
    {
        readonly TimeSpan length;
        readonly List<Keyframe> keyframes;
        readonly Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];
        TimeSpan currentPosition;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            this.length = length;
            this.keyframes = keyframes.OrderBy(k => k.Time).ToList();
            BoneTransforms = new ReadOnlyCollection<Matrix>(boneTransforms);
            CurrentPosition = TimeSpan.Zero;
        }

        /// <summary>One per avatar bone, from the latest keyframe at or before CurrentPosition; Identity for a bone with none.</summary>
        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                for (int i = 0; i < AvatarRenderer.BoneCount; i++)
                    boneTransforms[i] = Matrix.Identity;
                foreach (Keyframe keyframe in keyframes)
                {
                    if (keyframe.Time > currentPosition)
                        break;
                    boneTransforms[keyframe.Bone] = keyframe.Transform;
                }
            }
        }

        /// <summary>As a preset's AvatarAnimation moves on: wrapping round when looping, and otherwise stopping at the end.</summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            CurrentPosition = AvatarAnimation.Advance(currentPosition, elapsedAnimationTime, length, loop);
        }
    }
}
