// Blank placeholder effect (the original shader source is not in the repository): the techniques the code sets, each one empty pass.
technique Blur
{
	pass P0
	{
	}
}
