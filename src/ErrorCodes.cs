namespace WallDreamer
{
}
