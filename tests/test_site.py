# Starts the site with host/start.sh on 127.0.0.1 and uses it as browsers do.
import os, re, signal, subprocess, threading, time, urllib.parse, urllib.request
import pytest

URL = "http://127.0.0.1:%s/Default.aspx" % os.environ.setdefault("PORT", "18080")
GRIDS = ("GridControlCometAjax1", "GridControlCometAjax2")


@pytest.fixture(scope="module")
def site():
    host = subprocess.Popen([os.path.join(os.path.dirname(__file__), "..", "host", "start.sh")], start_new_session=True)
    try:
        for _ in range(300):
            try:
                urllib.request.urlopen(URL, timeout=60)
                break
            except OSError:
                assert host.poll() is None, "the site did not start"
                time.sleep(1)
        yield
    finally:
        os.killpg(host.pid, signal.SIGTERM)


def client():
    return urllib.request.build_opener(urllib.request.HTTPCookieProcessor())


def open_page(browser):
    return browser.open(URL, timeout=60).read().decode()


def shown_version(page, grid):
    return int(re.search(r"DynGrid\['%s'\]\((\d+)\)" % grid, page).group(1))


def values(html):
    return re.findall(r"<td style=\"color:(?:Black|DarkGreen|Red);\">(\d+\.\d\d)</td>", html)


def callback(browser, page, grid, version):
    form = {"__VIEWSTATE": re.search(r'id="__VIEWSTATE" value="([^"]*)"', page).group(1),
            "__CALLBACKID": grid, "__CALLBACKPARAM": str(version)}
    start = time.time()
    answer = browser.open(URL, urllib.parse.urlencode(form).encode(), timeout=60).read().decode()
    new_version, html = re.search(r"(\d+)\|(<table.*)", answer, re.S).groups()
    return time.time() - start, int(new_version), html


def test_page_shows_title_and_two_grids_of_values(site):
    page = open_page(client())
    assert re.search(r"<title>\s*Sample: COMET based GridControlCometAjax Custom Control\. ", page)
    for grid in GRIDS:
        html = page.split('<div id="%s">' % grid)[1].split("</div>")[0]
        assert len(values(html)) == 25


def test_each_client_receives_changed_grids_through_held_request(site):
    answers = {}

    def wait(name, browser, page, grid):
        sent = shown_version(page, grid)
        answers[name, grid] = (sent,) + callback(browser, page, grid, sent)

    held = []
    for name in ("first", "second"):
        browser = client()
        page = open_page(browser)
        held += [threading.Thread(target=wait, args=(name, browser, page, grid)) for grid in GRIDS]
    for thread in held:
        thread.start()
    for thread in held:
        thread.join()
    assert len(answers) == 4
    for sent, seconds, version, html in answers.values():
        assert version > sent and seconds < 5 and len(values(html)) == 25


def test_client_that_is_behind_is_answered_at_once_while_its_other_requests_are_held(site):
    browser = client()
    page = open_page(browser)
    until = time.time() + 3

    def follow(grid):
        version = shown_version(page, grid)
        while time.time() < until:
            version = callback(browser, page, grid, version)[1]

    held = [threading.Thread(target=follow, args=(grid,)) for grid in GRIDS]
    for thread in held:
        thread.start()
    for _ in range(3):
        seconds, _, html = callback(browser, page, GRIDS[0], -1)
        assert seconds < 0.5 and len(values(html)) == 25
    for thread in held:
        thread.join()
