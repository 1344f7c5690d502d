/*
 * Stand-in for the device's system library coredll, for the calls that SrcEditorForm P/Invokes.
 * The caret calls are plain and report success; SetCapture keeps the handle that GetCapture
 * returns; IsClipboardFormatAvailable asks the X display whether CLIPBOARD has an owner.
 */
#include <stddef.h>

typedef void Display;
typedef unsigned long Atom;
typedef unsigned long Window;
extern Display *XOpenDisplay(const char *name);
extern Atom XInternAtom(Display *display, const char *name, int only_if_exists);
extern Window XGetSelectionOwner(Display *display, Atom selection);

#define CF_UNICODETEXT 13

static void *capture = NULL;
static Display *display = NULL;

int CreateCaret(void *hwnd, void *bitmap, int width, int height) { return 1; }
int ShowCaret(void *hwnd) { return 1; }
int DestroyCaret(void) { return 1; }
int SetCaretPos(int x, int y) { return 1; }

void *SetCapture(void *hwnd)
{
	void *previous = capture;
	capture = hwnd;
	return previous;
}

void *GetCapture(void) { return capture; }

int IsClipboardFormatAvailable(int format)
{
	if (format != CF_UNICODETEXT)
		return 0;
	if (display == NULL && (display = XOpenDisplay(NULL)) == NULL)
		return 0;
	return XGetSelectionOwner(display, XInternAtom(display, "CLIPBOARD", 0)) != 0;
}
