/*
 * Turns hovering into a click. While the pointer is over this object and the parent Button is
 * interactable, Update adds unscaled time to the child Slider. Once that time passes dwellTime,
 * the button's onClick is invoked and the bar resets. BtnClicked, registered in Start, resets the
 * bar after any click, and leaving the object resets it as well. With isLoop set, the pointer flag
 * stays true, so the bar refills and fires again while the pointer stays.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BarSlider
{
    public class BarSlider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Slider thisSlider;
        private Button thisBtn;
        private bool onPointer;
        private float time;
        
        [Header("Parameter")]
        public float dwellTime = 1.5f;
        public bool isLoop;
        
        void Start()
        {
            time = 0f;
            
            thisBtn = GetComponentInParent<Button>();
            thisSlider = GetComponentInChildren<Slider>();

            thisSlider.value = time;
            onPointer = false;
            
            thisBtn.onClick.AddListener(BtnClicked);
            // A full bar equals dwellTime seconds, for example 1.5.
            thisSlider.maxValue = dwellTime;
        }

        private void Update()
        {
            // Bar slider の更新
            if (onPointer && thisBtn.interactable)
            {
                // Unscaled time keeps the bar filling even when Time.timeScale is 0.
                time += Time.unscaledDeltaTime;
                thisSlider.value = time;
                
                // 指定時間を超えたら、スライダリセットして、ボタンを押す処理
                if (time > dwellTime)
                {
                    // ループのときは、pointed == trueのままにしたいのでここで更新しておく
                    onPointer = isLoop;
                    thisBtn.onClick.Invoke();
                    time = 0f;
                    thisSlider.value = time;
                }
            }
        }

        private void BtnClicked()
        {
            // ループのときは、pointed == trueのままにしたいので変更しない
            onPointer = isLoop;
            time = 0f;
            thisSlider.value = time;
        }
        
        // Pointerが入った時の処理
        public void OnPointerEnter(PointerEventData eventData)
        {
            onPointer = true;
        }
        
        // Pointerが出た時の処理
        public void OnPointerExit(PointerEventData eventData)
        {
            onPointer = false;
            time = 0f;
            thisSlider.value = time;
        }
    }
}
