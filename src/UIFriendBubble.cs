/*
 * A tap toggles a row of bubbles between collapsed and spread out along x. The move eases over
 * transitionDuration, and afterwards the button collider is widened or restored to match. A
 * StartLevel notification disables the collider.
 */
using UnityEngine;
using System.Collections;

public class UIFriendBubble : UITapButton
{
		public BoxCollider buttonCollider;
		public Transform[] bubbles;
		public float moveDistance = 0.2f;
		public float transitionDuration = 0.25f;
		public bool expanded;

		/// <summary>
		/// Per-bubble start and target positions, reused across taps and reallocated only when the
		/// bubble count changes.
		/// </summary>
		Vector3[] startPos, endPos;
		bool moving;
		Vector3 colliderSize;
		
		protected override void Awake ()
		{
				base.Awake ();
				NotificationCenter.DefaultCenter.AddObserver (this, "StartLevel");
		}
		
		protected override void OnTap ()
		{
				if (bubbles == null || bubbles.Length == 0) {
						return;
				}

				if (Debug.isDebugBuild) {Debug.Log("TAPPING ON BUTTON");}

				
				StartCoroutine (Move ());
		}
		
		void StartLevel ()
		{
				buttonCollider.enabled = false;
		}

		IEnumerator Move() {
				int count = bubbles.Length;
				
				if (!moving) {
						if (startPos == null || startPos.Length != count) {
								startPos = new Vector3[count];
						}
						
						if (endPos == null || endPos.Length != count) {
								endPos = new Vector3[count];
						}
						
						for (int i = 0; i < count; ++i) {
								startPos [i] = bubbles [i].localPosition;
						}
						
						if (!expanded) {
								// The collapsed collider size is recorded only when starting from
								// collapsed, so collapsing later can restore it.
								colliderSize = buttonCollider.size;
						}
				} else {
						startPos = endPos;
				}
				
				// Offsets are symmetric about the middle bubble. With 3 bubbles and moveDistance
				// 0.2, the midpoint is 1, giving shifts of -0.2, 0 and +0.2 when expanding, and
				// the opposite shifts when collapsing.
				float midpoint = (count - 1) / 2.0f;

				for (int i = 0; i < count; ++i) {
						if (expanded) {
								endPos [i] = new Vector3 (startPos [i].x - ((i - midpoint) * moveDistance), startPos [i].y, startPos [i].z);
						} else {
								endPos [i] = new Vector3 (startPos [i].x + ((i - midpoint) * moveDistance), startPos [i].y, startPos [i].z);
						}
				}
				
				expanded = !expanded;
				
				float t = 0;
				
				moving = true;
				while (t < 1) {
						t += Time.deltaTime / transitionDuration;
						if (t > 1) { t = 1; }
						
						for (int i = 0; i < count; ++i) {
								// -t*(t-2) equals 2t - t², an ease-out curve: t = 0.5 gives 0.75
								// of the distance.
								bubbles [i].localPosition = Vector3.Lerp (startPos [i], endPos [i], -t * (t - 2));
						}

						yield return null;
				}
				
				if (expanded) {
						// The width is the span from the first bubble to the last plus
						// moveDistance. Bubbles collapsed at x = 0 end at -0.2 and 0.2, so the
						// width is 0.4 + 0.2 = 0.6.
						buttonCollider.size = new Vector3 (Mathf.Abs (endPos [count - 1].x - endPos [0].x) + moveDistance, colliderSize.y, colliderSize.z);
				} else {
						buttonCollider.size = colliderSize;
				}
				
				moving = false;
		}
}
