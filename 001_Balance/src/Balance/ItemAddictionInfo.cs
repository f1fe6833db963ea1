using FullInspector;
using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Links an item to an addiction: delay time, localised message key and effect to apply.
    /// </summary>
    public class ItemAddictionInfo
    {
        public Item item;

        public float time;
        
        [SerializeField] private string message;

        /// <summary>
        /// Сообщение, которое показывается о привыкании и его component
        /// Ключ для получения текста из файла локализации
        /// </summary>
        public string Message { get { return LC.T(message); } }

        public Effect effectToApply;
    }
}
