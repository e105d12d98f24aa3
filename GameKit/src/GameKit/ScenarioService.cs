/*
 * Steps a cursor through a list of Paragraphs. Initialize stores the list and parks the cursor at
 * -1, before the first entry. NextParagraph and PreviousParagraph move it one place and return
 * that entry, or null at either end, marking it first or last from its new position.
 */
namespace GameKit {
using UnityEngine;
using System.Collections.Generic;

public class ScenarioService : Service {
	public List<Paragraph> Paragraphs { get; private set; }
	private int indexOfParagraph;
	
	public void Initialize(List<Paragraph> paragraphs){
		Paragraphs = paragraphs;
		indexOfParagraph = -1;
	}
	
	public Paragraph PreviousParagraph(){
		Paragraph paragraph = null;
		if (HasPrevious()) {
			indexOfParagraph --;
			paragraph = Paragraphs[indexOfParagraph];
			setPreviousNext(paragraph);
		}
		return paragraph;
	}
	public Paragraph NextParagraph(){
		Paragraph paragraph = null;
		if (HasNext()) {
			indexOfParagraph ++;
			paragraph = Paragraphs[indexOfParagraph];
			setPreviousNext(paragraph);
		}
		return paragraph;
	}

	/// <summary>
	/// With three entries, index 0 is first only and index 2 is last only; a single entry is both.
	/// </summary>
	private void setPreviousNext(Paragraph paragraph) {
		if (HasPrevious()) {
			paragraph.IsFirst = false;
		}else{
			paragraph.IsFirst = true;
		}
		if (HasNext()) {
			paragraph.IsLast = false;
		}else{
			paragraph.IsLast = true;
		}
	}
	public bool HasPrevious(){
		if (Paragraphs.Count >= 0) {
			if (indexOfParagraph > 0) {
				return true;
			}else{
				return false;
			}
		}else{
			return false;
		}
	}
	public bool HasNext(){
		if (indexOfParagraph + 1 < Paragraphs.Count ) {
			return true;
		}else{
			return false;
		}
	}
}
}
