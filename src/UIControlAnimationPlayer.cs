/*
 * When the node becomes ready, it scans every animation it holds and rewrites their position keys.
 * Any Vector2 key whose X is approximately 940 gets X set to half the visible viewport width,
 * keeping Y, and each change is printed.
 */
using Godot;
using System;

public partial class UIControlAnimationPlayer : AnimationPlayer
{
	public override void _Ready()
	{
		 // The center is read once at ready time, so later viewport resizes do not move the keys
		 // again.
		 Vector2 screenSize = GetViewport().GetVisibleRect().Size;
        float centerX = screenSize.X / 2f;

        foreach (var anim in GetAnimationList())
        {
            var animation = GetAnimation(anim);

            for (int trackIdx = 0; trackIdx < animation.GetTrackCount(); trackIdx++)
            {
                if (animation.TrackGetType(trackIdx) != Animation.TrackType.Value)
                    continue;

                string path = animation.TrackGetPath(trackIdx).ToString();
                if (!path.EndsWith(":position")) continue;

                int keyCount = animation.TrackGetKeyCount(trackIdx);

                for (int k = 0; k < keyCount; k++)
                {
                    Variant keyValue = animation.TrackGetKeyValue(trackIdx, k);
                    // Non-Vector2 keys are skipped so that the cast below is only applied to
                    // Vector2 values.
                    if (keyValue.VariantType != Variant.Type.Vector2)
                        continue;

                    Vector2 pos = (Vector2)keyValue;

                    // With a viewport 1280 wide, a key at (940, 300) becomes (640, 300).
                    if (Mathf.IsEqualApprox(pos.X, 940f))
                    {
                        pos.X = centerX;
                        animation.TrackSetKeyValue(trackIdx, k, pos);

                        GD.Print($"Modified {anim} track {trackIdx} key {k} → new pos {pos}");
                    }
                }
            }
        }
	}

}
