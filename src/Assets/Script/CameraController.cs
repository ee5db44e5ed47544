/*
 * Moves and pitches the camera from keyboard input every frame and restores its starting pose on
 * Backspace. Start records the pose, and Update runs movement, rotation and reset in that order,
 * so on a reset frame the camera ends at the stored pose.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public float moveSpeed = 5f;
    public float rotationSpeed = 50f;

    private Vector3 initialPosition;
    private Quaternion initialRotation;


    void Start()
    {
        // 初期位置と初期回転を記録
        initialPosition = transform.position;
        initialRotation = transform.rotation;
    }

    void Update()
    {
        HandleMovement();
        HandleRotation();
        HandleReset();
    }

    void HandleMovement()
    {
        // ローカル座標の移動方向
        Vector3 moveDir = Vector3.zero;

        // Steps are scaled by Time.deltaTime, so speed is moveSpeed units per second at any frame
        // rate; opposite keys held together cancel out.
        if (Input.GetKey(KeyCode.LeftArrow)) moveDir.x -= moveSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.RightArrow)) moveDir.x += moveSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.UpArrow)) moveDir.y += moveSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.DownArrow)) moveDir.y -= moveSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.U)) moveDir.z -= moveSpeed * Time.deltaTime;
        if (Input.GetKey(KeyCode.D)) moveDir.z += moveSpeed * Time.deltaTime;

        // ローカル座標に移動
        transform.Translate(moveDir, Space.Self);
    }

    void HandleRotation()
    {
        // Shift with Up/Down pitches the camera, but HandleMovement reads the same arrow keys, so
        // the camera also moves vertically while it pitches.
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            float rotateX = 0f;
            if (Input.GetKey(KeyCode.UpArrow)) rotateX -= rotationSpeed * Time.deltaTime;
            if (Input.GetKey(KeyCode.DownArrow)) rotateX += rotationSpeed * Time.deltaTime;

            // カメラ自身の回転出力（ローカル空間）
            transform.Rotate(rotateX, 0f, 0f);
        }
    }

    void HandleReset()
    {
        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            transform.position = initialPosition;
            transform.rotation = initialRotation;
        }

    }

}
