// Blank placeholder effect (the original shader source is not in the repository): the techniques the code sets, each one empty pass.
technique RenderPosition
{
	pass P0
	{
	}
}
technique RenderNormal
{
	pass P0
	{
	}
}
technique RenderOcclusion
{
	pass P0
	{
	}
}
