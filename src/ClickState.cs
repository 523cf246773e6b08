/*
 * Phases of a click or touch: none, began, moved, ended.
 */
using UnityEngine;

enum ClickState {
	None,
	Began,
	Moved,
	Ended,
}
