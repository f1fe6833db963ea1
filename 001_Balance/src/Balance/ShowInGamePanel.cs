/*
 * Loads the configured modal prefab asset and hands it to the scene's game panel to display,
 * yielding no further actions.
 */
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace Balance
{
    [InspectorDropdownName("ShowInGamePanel")]
    public class ShowInGamePanel : ICharacterModifyAction
    {
        [SerializeField]
        private AssetRef<ControlModal> prefab;

        public IEnumerable<ICharacterModifyAction> Handle(CharacterEntity context)
        {
            SceneObj<GamePanel>.SceneInstance.ShowGraphic(prefab.asset);
            yield break;
        }
    }
}
