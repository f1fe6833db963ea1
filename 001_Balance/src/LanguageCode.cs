/*
 * Languages the game can be shown in. Zero is no value on purpose: LC and Language read a zero
 * code as "no language chosen yet" and use the settings default instead.
 */
public enum LanguageCode
{
    EN = 1,
    RU = 2
}
