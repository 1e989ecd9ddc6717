using UnityEngine;
namespace PrineRen
{
    public class StickControl : MonoBehaviour
    {
        public GameObject _GunGrip;
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            float leftRight = 0;
            float backForwards = 0;
            // Each axis is clamped to 0.1 to 0.4 and y is always 0; for example, a stick x of 0.6
            // gives a grip x of 0.4.
            leftRight = Mathf.Clamp(this.transform.localPosition.x, 0.1f, 0.4f);
            backForwards = Mathf.Clamp(this.transform.localPosition.z, 0.1f, 0.4f);

            _GunGrip.transform.localPosition = new Vector3(leftRight, 0, backForwards);
        }
    }
}
