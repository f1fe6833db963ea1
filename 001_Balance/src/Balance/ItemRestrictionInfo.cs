using FullInspector;
using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Ограничения на вход для объекта в из config
    /// </summary>

    public class ItemRestrictionInfo
    {
        public Item item;

        [SerializeField] private string message;

        /// <summary>
        /// Сообщение, которое показывается, когда активируется ограничение на вход для объекта в инвентаре
        /// Ключ для получения текста из файла локализации
        /// </summary>
        public string Message { get { return LC.T(message); } }
    }
}
