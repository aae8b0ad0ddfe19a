/*
 * Declares the polled input queries for camera gestures (drag, orbit, zoom, drag-zoom), back and 1
 * key presses, pointer-over-object checks, scroll, pointer positions, and movement and speed
 * flags, all behind one interface.
 */
using UnityEngine;

public interface IInput
{
    /// <summary>
    /// Each gesture has separate start, update and end queries, so callers can follow its phases.
    /// </summary>
    bool isDragStart();
    bool isDragUpdate();
    bool isDragEnd();
    bool isOrbitStart();
    bool isOrbitUpdate();
    bool isOrbitEnd();
    bool isZoomStart();
    bool isZoomUpdate();
    bool isZoomEnd();
    bool isDragZoomStart();
    bool isDragZoomUpdate();
    bool isDragZoomEnd();
    bool isBackPressed();
    bool is1Pressed();
    bool isPointerOverGameObject();
    bool isPointerOverGameObject(int id);
    float scrollValue { get; }
    Vector3 mousePosition { get; }
    Vector3 finger2Position { get; }
    Vector2 deltaMouseOrJoystick { get; }

	bool onSpeedIncreasePressed { get; }
	bool onSpeedDecreasePressed { get; }
	bool onMoveForward { get; }
	bool onMoveBackward { get; }
	bool onMoveLeft { get; }
	bool onMoveRight { get; }
}
