/// <summary>How demos are written (CGameTe.eri): bfc keeps LastGame.dmo as it is, from bfd the file
/// is buffered and renamed after the match, and from 2 every frame is flushed.</summary>
internal enum cj { bfc, bfd }
