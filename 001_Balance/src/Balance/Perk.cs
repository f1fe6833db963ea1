/*
 * Perk balance entry whose caption and description are localized through LC.T, using keys built
 * from the object's name.
 */
using FullInspector;

using System;

using UnityEngine;

namespace Balance {
    public class Perk : BalanceObject<Perk>, IViewable {
        public string Caption {
            get {
                return LC.T(name + "_caption");
            }
        }

        public string Description {
            get {
                return LC.T(name + "_description");
            }
        }

        /// <summary>
        /// Joins caption and description with Environment.NewLine; when the description is null or
        /// empty, only the caption is returned, so no trailing newline appears.
        /// </summary>
        public string FullDescription {
            get {
                string caption = Caption;
                string description = Description;
                if (!String.IsNullOrEmpty(description)) {
                    return caption + Environment.NewLine + description;
                } else {
                    return caption;
                }
            }
        }

        public Sprite Icon { get; private set; }

        public ICharacterModifyAction action;
    }
}
