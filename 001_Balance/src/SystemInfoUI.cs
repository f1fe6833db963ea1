using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Collections;
using System;
using System.Reflection;
using UnityEngine.Profiling;
#if !(UNITY_WEBGL || UNITY_TVOS)
#if UNITY_EDITOR || UNITY_STANDALONE
#else
using UnityEngine.Rendering;
#endif
#endif

public class SystemInfoUI : MonoBehaviour
{
    [SerializeField] protected Text systemInfoText;

    private void OnEnable()
    {
        systemInfoText.text = AppendStaticPropertiesValues<SystemInfo>(new StringBuilder()).ToString();
    }

    StringBuilder AppendStaticPropertiesValues<T>(StringBuilder sb) where T : class
    {
        sb.AppendFormat("- {0} -", typeof(T).FullName);
        sb.AppendLine();

        var propertyInfos = typeof(T).GetProperties(
            BindingFlags.Public |
            BindingFlags.Static);

        foreach (var info in propertyInfos)
        {
            try
            {
                if (info.IsDefined(typeof(ObsoleteAttribute), false))
                {
                    continue;
                }

                var value = info.GetValue(typeof(T), null);

                if (value.GetType().IsArray)
                {
                    var items = value as System.Collections.IEnumerable;
                    int c = 0;
                    foreach (var item in items)
                    {
                        sb.AppendFormat("{0} [{1}]: {2}", info.Name, c++, item.ToString());
                    }
                }
                else
                {
                    sb.AppendFormat("{0}: {1}", info.Name, info.GetValue(typeof(T), null));
                }
            }
            catch (Exception)
            {
                sb.AppendFormat("Failed to get: {0}", info.Name);
            }

            sb.AppendLine();
        }

        return sb;
    }
}
