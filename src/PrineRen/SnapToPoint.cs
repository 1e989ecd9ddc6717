using UnityEngine;
namespace PrineRen
{
    public class SnapToPoint : MonoBehaviour
    {
        public Transform pointSpapTo;
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // The object follows the target's world position and rotation every frame. It is
            // destroyed once the target is gone or destroyed.
            if (pointSpapTo != null)
            {
                this.gameObject.transform.position = pointSpapTo.transform.position;
                this.gameObject.transform.eulerAngles = pointSpapTo.transform.eulerAngles;
            }
            else if (pointSpapTo == null)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
