namespace ZalvaNex.CP.App
{
}
